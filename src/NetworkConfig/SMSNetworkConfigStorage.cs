/*
 * Reads and writes the SMS client settings kept in a GB2312 text file of name=value lines, found
 * in a folder named by a registry value. openConfigInfo parses the file into an
 * SMSNetworkConfigInfo. saveConfigInfo rewrites the same file line by line, replacing only known
 * names and keeping comments, section headers and unknown entries in place. Passwords are
 * Base64-encoded in the file through EncryptUtils. The private routines give other routes: reading
 * or updating ConfigInfo table rows, and a full rewrite with a fixed layout.
 */
using System;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Melverel.MB.Common.DB;
using Melverel.MB.Common.Security;

namespace Melverel.MB.Common.NetworkConfig
{
    /// <summary>
    /// One line of the file while it is being saved: a name=value line keeps its name and rejoined
    /// value, and any other line keeps an empty name with the whole line as its value.
    /// </summary>
    class Entry
    {
        private string _entryName = "";
        /// <summary>
        /// 表项名
        /// </summary>
        public string EntryName { get { return _entryName; } set { _entryName = value; } }

        private string _entryValue = "";
        /// <summary>
        /// 表项的值
        /// </summary>
        public string EntryValue { get { return _entryValue; } set { _entryValue = value; } }
    }

    public class SMSNetworkConfigStorage
    {
        public static readonly string defaultPath = @"./../config/UFmobileClient.ini";

        /// <summary>
        /// The value keyValueName under this HKEY_LOCAL_MACHINE subkey gives a folder; the settings
        /// file is configFileName inside its ufMobileSubFolderName subfolder.
        /// </summary>
        public static readonly string installLocationRegistryPath = @"SOFTWARE\SELSARO\UF2000\2.0\Install\CurrentInst";

        public static readonly string keyValueName = @"UFOCONFIGFILE";

        public static readonly string ufMobileSubFolderName = "ufMobile";

        public static readonly string configFileName = "UFmobileClient.ini";

        /// <summary>
        /// Throws SMSNetworkConfigStorageException when the file cannot be found.
        /// </summary>
        public static SMSNetworkConfigInfo openConfigInfo()
        {
            // 默认配置文件为www端安装路径\ufmobile\UFmobileClient.ini
            return openConfigInfoFromFile(null);
        }

        /// <summary>
        /// The file must already exist, since it is read before being rewritten; names not already
        /// in it are not added, so a setting without a line is not saved.
        /// </summary>
        public static void saveConfigInfo(SMSNetworkConfigInfo configInfo)
        {
            saveConfigInfoToFileWithoutOverwritten(configInfo, null);
        }

        /// <summary>
        /// Each lookup calls GetKeyValue, which builds its own connection, so nine round trips are
        /// made; a missing row or failed read leaves that property empty. Passwords are stored
        /// Base64 and decoded here, and SliceSpan and WriteLog are not read from the table.
        /// </summary>
        private static SMSNetworkConfigInfo openConfigInfoFromDB()
        {
            SMSNetworkConfigInfo configInfo = new SMSNetworkConfigInfo();

            string keyValue, keyType;

            // WWW Service URL
            ConfigInfoAccess.GetKeyValue("URL", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.ServiceURL = keyValue;
            }

            // Company ID
            ConfigInfoAccess.GetKeyValue("CompanyID", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.CompanyID = keyValue;
            }

            // WWW Service User ID
            ConfigInfoAccess.GetKeyValue("UID", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.UserID = keyValue;
            }

            // WWW Service User Password
            ConfigInfoAccess.GetKeyValue("PWD", EncryptMethod.Base64, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.Password = keyValue;
            }

            // Use Agent
            ConfigInfoAccess.GetKeyValue("UseAgent", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.UseAgent = keyValue;
            }

            // Agent IP
            ConfigInfoAccess.GetKeyValue("AgentIP", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.AgentIP = keyValue;
            }

            // Agent Port
            ConfigInfoAccess.GetKeyValue("AgentPort", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.AgentPort = keyValue;
            }

            // Agent User ID
            ConfigInfoAccess.GetKeyValue("AgentUID", EncryptMethod.None, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.AgentUserID = keyValue;
            }

            // Agent User Password
            ConfigInfoAccess.GetKeyValue("AgentPWD", EncryptMethod.Base64, out keyValue, out keyType);
            if (null != keyValue)
            {
                configInfo.AgentPassword = keyValue;
            }

            return configInfo;
        }

        /// <summary>
        /// Nine separate updates run with no transaction: if one throws, the ones before it stay
        /// written and the rest are not tried. CompanyID, UseAgent and AgentPort are tagged
        /// KeyType.INTEGER, the others KeyType.STRING.
        /// </summary>
        private static void saveConfigInfoToDB(SMSNetworkConfigInfo configInfo)
        {
            // WWW Service URL
            ConfigInfoAccess.SetKeyValue("URL", EncryptMethod.None, configInfo.ServiceURL, KeyType.STRING);

            // Company ID
            ConfigInfoAccess.SetKeyValue("CompanyID", EncryptMethod.None, configInfo.CompanyID, KeyType.INTEGER);

            // WWW Service User ID
            ConfigInfoAccess.SetKeyValue("UID", EncryptMethod.None, configInfo.UserID, KeyType.STRING);

            // WWW Service User Password
            ConfigInfoAccess.SetKeyValue("PWD", EncryptMethod.Base64, configInfo.Password, KeyType.STRING);

            // Use Agent
            ConfigInfoAccess.SetKeyValue("UseAgent", EncryptMethod.None, configInfo.UseAgent, KeyType.INTEGER);

            // Agent IP
            ConfigInfoAccess.SetKeyValue("AgentIP", EncryptMethod.None, configInfo.AgentIP, KeyType.STRING);

            // Agent Port
            ConfigInfoAccess.SetKeyValue("AgentPort", EncryptMethod.None, configInfo.AgentPort, KeyType.INTEGER);

            // Agent User ID
            ConfigInfoAccess.SetKeyValue("AgentUID", EncryptMethod.None, configInfo.AgentUserID, KeyType.STRING);

            // Agent User Password
            ConfigInfoAccess.SetKeyValue("AgentPWD", EncryptMethod.Base64, configInfo.AgentPassword, KeyType.STRING);

        }

        private static SMSNetworkConfigInfo openConfigInfoFromFile(string path)
        {
            // With no path given, the folder comes from the registry and the file name is always
            // configFileName.
            if (string.IsNullOrEmpty(path))
            {
                path = getConfigFileDirectoryPath() + "\\" + configFileName;
            }

            if (null == path || (!File.Exists(path)))
            {
                throw new SMSNetworkConfigStorageException(
                    "SMS服务连接配置文件不存在");
            }

            SMSNetworkConfigInfo configInfo = new SMSNetworkConfigInfo();
            // Read as GB2312, the same encoding both writers use.
            StreamReader readStream = new StreamReader(path, System.Text.Encoding.GetEncoding("GB2312"));
            string readLine = null;
            char[] separator = { '=' };
            string[] readSplitParts;
            while (null != (readLine = readStream.ReadLine()))
            {
                // Each line has its own try, so a line that throws, such as a PWD value that is
                // not valid Base64, is skipped and reading goes on.
                try
                {
                    readSplitParts = readLine.Split(separator);
                    // Empty lines, lines starting with '#', and lines with no '=' such as [SERVER]
                    // are skipped. Names are matched ignoring case but not trimmed, so ' URL=x' or
                    // 'URL =x' sets nothing. A later line with the same name overwrites an earlier
                    // one.
                    if (!string.IsNullOrEmpty(readLine) && !readLine.Substring(0, 1).Equals("#") && readSplitParts.Length > 1)
                    {
                        // 服务器部分 WWW
                        if ("URL".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.ServiceURL = combineArrayElement(readSplitParts);
                        }
                        else if ("CompanyID".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.CompanyID = combineArrayElement(readSplitParts);
                        }
                        else if ("UID".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.UserID = combineArrayElement(readSplitParts);
                        }
                        else if ("PWD".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            // Stored Base64 in the file and decoded to text through GB2312.
                            configInfo.Password = EncryptUtils.DecodeBase64(combineArrayElement(readSplitParts));
                        }

                        #region 代理部分
                        else if ("UseAgent".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.UseAgent = combineArrayElement(readSplitParts);
                        }
                        else if ("AgentIP".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.AgentIP = combineArrayElement(readSplitParts);
                        }
                        else if ("AgentPort".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.AgentPort = combineArrayElement(readSplitParts);
                        }
                        else if ("AgentUID".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.AgentUserID = combineArrayElement(readSplitParts);
                        }
                        else if ("AgentPWD".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.AgentPassword = EncryptUtils.DecodeBase64(combineArrayElement(readSplitParts));
                        }
                        #endregion
                        #region 写日志记录
                        else if ("SliceSpan".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.SliceSpan = combineArrayElement(readSplitParts);
                        }
                        else if ("WriteLog".Equals(readSplitParts[0], StringComparison.OrdinalIgnoreCase))
                        {
                            configInfo.WriteLog = combineArrayElement(readSplitParts);
                        }
                        #endregion
                    }

                }
                catch (Exception)
                {

                }
            }
            readStream.Close();
            return configInfo;
        }

        /// <summary>
        /// Rejoins every part after the first '=', so a value may itself contain '='. For the line
        /// URL=a?b=c the parts are URL, a?b and c, and the result is a?b=c. Callers make sure there
        /// are at least two parts; the value is not trimmed.
        /// </summary>
        private static string combineArrayElement(string[] array)
        {
            string element = "";
            if (array.Length > 2)
            {
                element = array[1];
                for (int i = 2; i < array.Length; i++)
                {
                    element = element + "=" + array[i];
                }
            }
            else
            {
                element = array[1];
            }
            return element;
        }

        /// <summary>
        /// Reads the whole file into Entry objects first, then writes them back in the same order
        /// over the same file.
        /// </summary>
        private static void saveConfigInfoToFileWithoutOverwritten(SMSNetworkConfigInfo configInfo, string path)
        {
            string dirPath = null;
            if (string.IsNullOrEmpty(path))
            {
                dirPath = getConfigFileDirectoryPath();
            }
            else
            {
                // Only the folder of a given path is used; the file name is always configFileName.
                dirPath = Path.GetDirectoryName(path);
            }

            // If the registry lookup finds nothing or a given folder does not exist, this throws
            // before any file is touched.
            if (null == dirPath || (!Directory.Exists(dirPath)))
            {
                throw new SMSNetworkConfigStorageException("SMS服务连接配置文件存储错误");
            }

            path = dirPath + "\\" + configFileName;
            if (File.Exists(path))
            {
                // Clears a read-only attribute so the StreamWriter below can overwrite the file.
                File.SetAttributes(path, FileAttributes.Normal);
            }
            // All lines must be in memory before the writer opens, because the writer truncates
            // this same file.
            StreamReader readStream = new StreamReader(path, System.Text.Encoding.GetEncoding("GB2312"));
            string readLine = null;
            char[] separator = { '=' };
            string[] readSplitParts;
            ArrayList remain = new ArrayList();
            while (null != (readLine = readStream.ReadLine()))
            {
                Entry entry = new Entry();
                readSplitParts = readLine.Split(separator);
                // This is the same test the reader uses to tell name=value lines from the others.
                if (!string.IsNullOrEmpty(readLine) && !readLine.Substring(0, 1).Equals("#") && readSplitParts.Length > 1)
                {
                    entry.EntryName = readSplitParts[0];
                    entry.EntryValue = combineArrayElement(readSplitParts);
                }
                else
                {
                    entry.EntryName = "";
                    entry.EntryValue = readLine;
                }
                remain.Add(entry);

            }
            readStream.Close();

            StreamWriter writeStream = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("GB2312"));
            // Names are trimmed before matching here. Every line with a known name, repeats
            // included, is replaced by the value from configInfo, with passwords Base64-encoded.
            foreach (Entry entry in remain)
            {
                //服务器部分 WWW
                if ("URL".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("URL=" + configInfo.ServiceURL);
                }
                else if ("CompanyID".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("CompanyID=" + configInfo.CompanyID);
                }
                else if ("UID".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("UID=" + configInfo.UserID);
                }
                else if ("PWD".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("PWD=" + EncryptUtils.EncodeBase64(configInfo.Password));
                }

                #region 代理部分
                else if ("UseAgent".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("UseAgent=" + configInfo.UseAgent);
                }
                else if ("AgentIP".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("AgentIP=" + configInfo.AgentIP);
                }
                else if ("AgentPort".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("AgentPort=" + configInfo.AgentPort);
                }
                else if ("AgentUID".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("AgentUID=" + configInfo.AgentUserID);
                }
                else if ("AgentPWD".Equals(entry.EntryName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    writeStream.WriteLine("AgentPWD=" + EncryptUtils.EncodeBase64(configInfo.AgentPassword));
                }
                #endregion
                else
                {
                    // Lines with a name are rebuilt as name=value, which gives back the original
                    // text because the value was rejoined with '='. Other lines, including
                    // comments and section headers, are written unchanged.
                    if (!"".Equals(entry.EntryName))
                    {
                        writeStream.WriteLine(entry.EntryName + "=" + entry.EntryValue);
                    }
                    else
                    {
                        writeStream.WriteLine(entry.EntryValue);
                    }
                }
            }
            writeStream.Close();
        }

        /// <summary>
        /// Deletes any existing file and writes a fixed layout with [SERVER] and [AGENT] sections.
        /// PWD and AgentPWD are written as held in configInfo with no Base64 step, and SliceSpan
        /// and WriteLog are not written.
        /// </summary>
        private static void saveConfigInfoToFile(SMSNetworkConfigInfo configInfo, string path)
        {
            string dirPath = null;
            if (string.IsNullOrEmpty(path))
            {
                dirPath = getConfigFileDirectoryPath();
            }
            else
            {
                dirPath = Path.GetDirectoryName(path);
            }

            if (null == dirPath || (!Directory.Exists(dirPath)))
            {
                throw new SMSNetworkConfigStorageException("SMS服务连接配置文件存储错误");
            }

            path = dirPath + "\\" + configFileName;
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }

            StreamWriter writeStream = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("GB2312"));
            writeStream.WriteLine("[SERVER]");
            writeStream.WriteLine("URL=" + configInfo.ServiceURL);
            writeStream.WriteLine("CompanyID=" + configInfo.CompanyID);
            writeStream.WriteLine("UID=" + configInfo.UserID);
            writeStream.WriteLine("PWD=" + configInfo.Password);
            writeStream.WriteLine("[AGENT]");
            // A comment line; the reader skips it because it starts with '#'.
            writeStream.WriteLine("#UseAgent：标识是否使用代理服务器，1－使用；0－不使用");
            writeStream.WriteLine("UseAgent=" + configInfo.UseAgent);
            writeStream.WriteLine("AgentIP=" + configInfo.AgentIP);
            writeStream.WriteLine("AgentPort=" + configInfo.AgentPort);
            writeStream.WriteLine("AgentUID=" + configInfo.AgentUserID);
            writeStream.WriteLine("AgentPWD=" + configInfo.AgentPassword);
            writeStream.Close();
        }

        /// <summary>
        /// 从注册表中获取配置文件路径
        /// </summary>
        /// <returns></returns>
        private static string getConfigFileDirectoryPath()
        {
            string configFilePath = null;
            string configFileDirPath = null;
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(installLocationRegistryPath, false);
            if (null == parentKey)
            {
                return null;
            }

            try
            {
                configFileDirPath = (string)parentKey.GetValue(keyValueName);
                configFilePath = configFileDirPath + "\\" + ufMobileSubFolderName;
                return configFilePath;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                parentKey.Close();
            }
        }
    }

    /// <summary>
    /// Thrown when the settings file or its folder cannot be found.
    /// </summary>
    public class SMSNetworkConfigStorageException : Exception
    {
        public SMSNetworkConfigStorageException()
        { }

        public SMSNetworkConfigStorageException(string msg)
            : base(msg)
        { }

        public SMSNetworkConfigStorageException(string msg, Exception inner)
            : base(msg, inner)
        { }
    }
}
