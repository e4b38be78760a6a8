/*
 * Holds database connection settings as plain strings, each defaulting to an empty string; the
 * DBUtility loaders fill it, and DBConnectionFactory and the DBUtility writers read it.
 */
namespace Melverel.MB.Common.DB
{
    public class DBInfo
    {
        private string _databaseType = "";
        public string DatabaseType
        {
            get { return _databaseType; }
            set { _databaseType = value; }
        }

        private string _databaseHostName = "";
        public string DatabaseHostName
        {
            get { return _databaseHostName; }
            set { _databaseHostName = value; }
        }

        private string _databaseName = "";
        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        private string _userName = "";
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Kept in plain text; the registry writer stores it as is and the XML writer only escapes
        /// it.
        /// </summary>
        private string _password = "";
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        private string _maxConnection = "";
        public string MaxConnection
        {
            get { return _maxConnection; }
            set { _maxConnection = value; }
        }

        private string _provider = "";
        public string Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        /// <summary>
        /// Held as text: OpenDBInfoFromXML sets it to "30", and the registry loader copies the
        /// pagesize value, which may be null.
        /// </summary>
        private string _pageSize = "";
        public string PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }
    }
}
