/*
 * Holds the SMS service connection settings as strings, each defaulting to empty.
 * SMSNetworkConfigStorage fills it from the client settings file and writes it back, and its
 * private routines can also map it to ConfigInfo rows.
 */
namespace Melverel.MB.Common.NetworkConfig
{
    public class SMSNetworkConfigInfo
    {
        private string _serviceURL = "";
        /// <summary>
        /// UFO 服务器的 URL
        /// </summary>
        public string ServiceURL
        {
            get { return _serviceURL; }
            set { _serviceURL = value; }
        }

        private string _companyID = "";
        /// <summary>
        /// 企业帐套
        /// </summary>
        public string CompanyID
        {
            get { return _companyID; }
            set { _companyID = value; }
        }

        private string _userID = "";
        /// <summary>
        /// 登录 UFO 服务器的 ID
        /// </summary>
        public string UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        /// <summary>
        /// Held decoded; the storage code Base64-decodes it when reading the file or table and
        /// encodes it when saving through the preserving file writer or the table.
        /// </summary>
        private string _password = "";
        /// <summary>
        /// 登录 UFO 服务器的密码
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Kept as text; the file written by saveConfigInfoToFile documents 1 for use and 0 for no
        /// use, and the table stores it with KeyType.INTEGER.
        /// </summary>
        private string _useAgent = "";
        /// <summary>
        /// 标识是否使用代理服务器
        /// </summary>
        public string UseAgent
        {
            get { return _useAgent; }
            set { _useAgent = value; }
        }

        private string _agentIP = "";
        /// <summary>
        /// 连接代理服务器的 IP 地址
        /// </summary>
        public string AgentIP
        {
            get { return _agentIP; }
            set { _agentIP = value; }
        }

        /// <summary>
        /// Held as text and not checked as a number here; saving to the table marks it
        /// KeyType.INTEGER.
        /// </summary>
        private string _agentPort = "";
        /// <summary>
        /// 连接代理服务器的端口
        /// </summary>
        public string AgentPort
        {
            get { return _agentPort; }
            set { _agentPort = value; }
        }

        private string _agentUserID = "";
        /// <summary>
        /// 登录代理服务器请求验证的 ID
        /// </summary>
        public string AgentUserID
        {
            get { return _agentUserID; }
            set { _agentUserID = value; }
        }

        private string _agentPassword = "";
        /// <summary>
        /// 登录代理服务器请求验证的密码
        /// </summary>
        public string AgentPassword
        {
            get { return _agentPassword; }
            set { _agentPassword = value; }
        }

        /// <summary>
        /// Only filled from the file; neither save routine writes it from this object, though the
        /// preserving save keeps the line already in the file.
        /// </summary>
        private string _sliceSpan = "";
        /// <summary>
        /// 分片传输时每片数据的大小
        /// </summary>
        public string SliceSpan
        {
            get { return _sliceSpan; }
            set { _sliceSpan = value; }
        }

        #region 写日志记录
        private string _writeLog = "";
        /// <summary>
        /// 标识是否记录TcpIp连接日志
        /// </summary>
        public string WriteLog
        {
            get { return _writeLog; }
            set { _writeLog = value; }
        }
        #endregion
    }
}
