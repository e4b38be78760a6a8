/*
 * Loads and saves the database connection settings that DBConnectionFactory uses. OpenDBInfo and
 * SaveDBInfo both go to a subkey of HKEY_LOCAL_MACHINE; path names that subkey, and
 * defaultRegistryPath takes over when path is null or empty. The XML methods are a separate route
 * through a GB2312 text file with a fixed layout. Only the file reader throws
 * DBConfigStorageException, and it wraps any failure inside it.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Melverel.MB.Common.DB
{
    public class DBConfigStorageException : Exception
    {
        public DBConfigStorageException()
        { }

        public DBConfigStorageException(string msg)
            : base(msg)
        { }

        public DBConfigStorageException(string msg, Exception inner)
            : base(msg, inner)
        { }
    }
    public class DBUtility
    {
        /// <summary>
        /// Relative to the process working directory, not to the program's own folder.
        /// </summary>
        public static readonly string defaultPath = @"./../config/DataBaseConfig.xml";

        public static readonly string defaultRegistryPath = @"SOFTWARE\UFIDA\UFMobile\1.0\DbaseSet";

        /// <summary>
        /// The path here is a registry subkey passed on to SaveDBInfoRegistry, not a file name.
        /// </summary>
        public static void SaveDBInfo(DBInfo dbInfo)
        {
            SaveDBInfo(dbInfo, null);
        }

        public static void SaveDBInfo(DBInfo dbInfo, string path)
        {
            SaveDBInfoRegistry(dbInfo, path);
        }

        /// <summary>
        /// Writes database, pagesize, source, user and userpwd under HKLM, creating the key if it
        /// is absent. Provider and MaxConnection are not saved. Write access to HKLM is required. A
        /// null property value makes SetValue throw; the key is closed all the same.
        /// </summary>
        public static void SaveDBInfoRegistry(DBInfo dbInfo, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = defaultRegistryPath;
            }

            // Both branches close the key they hold, so the single OpenSubKey with write access
            // below serves a new and an existing key alike.
            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(path, true);
            if (null == parentKey)
            {
                Registry.LocalMachine.CreateSubKey(path).Close();
            }
            else
            {
                parentKey.Close();
            }

            parentKey = Registry.LocalMachine.OpenSubKey(path, true);
            try
            {
                // These value names match those OpenDBInfoFromRegistry reads, so a save followed
                // by a load gives back the same five fields.
                parentKey.SetValue("database", dbInfo.DatabaseName, RegistryValueKind.String);
                parentKey.SetValue("pagesize", dbInfo.PageSize, RegistryValueKind.String);
                parentKey.SetValue("source", dbInfo.DatabaseHostName, RegistryValueKind.String);
                parentKey.SetValue("user", dbInfo.UserName, RegistryValueKind.String);
                parentKey.SetValue("userpwd", dbInfo.Password, RegistryValueKind.String);
            }
            finally
            {
                parentKey.Close();
            }
        }

        /// <summary>
        /// The config folder is created relative to the working directory even when path points
        /// elsewhere. Values are XML-escaped, so a '&lt;' or '&amp;' in a password reads back as
        /// it was.
        /// </summary>
        public static void SaveDBInfoXML(DBInfo dbInfo, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = defaultPath;
            }

            if (!Directory.Exists(@"./../config/"))
            {
                Directory.CreateDirectory(@"./../config/");
            }

            // Attributes are reset first so that a read-only file can still be deleted.
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }

            // The declaration names no encoding; OpenDBInfoFromXML reads the file as GB2312
            // itself, so both sides must keep that encoding.
            StreamWriter writeStream = new StreamWriter(path, false, Encoding.GetEncoding("GB2312"));
            writeStream.WriteLine("<?xml version=\"1.0\" ?>");
            writeStream.WriteLine("<config>");
            writeStream.WriteLine("   <database>");
            // Always written as MsSqlServer; the reader ignores this element and leaves
            // DatabaseType empty.
            writeStream.WriteLine("      <databaseType>MsSqlServer</databaseType>");
            writeStream.WriteLine("      <databaseHostName>" + SecurityElement.Escape(dbInfo.DatabaseHostName) + "</databaseHostName>");
            writeStream.WriteLine("      <databaseName>" + SecurityElement.Escape(dbInfo.DatabaseName) + "</databaseName>");
            writeStream.WriteLine("      <userName>" + SecurityElement.Escape(dbInfo.UserName) + "</userName>");
            writeStream.WriteLine("      <password>" + SecurityElement.Escape(dbInfo.Password) + "</password>");
            writeStream.WriteLine("   </database>");
            writeStream.WriteLine("</config>");
            writeStream.Close();
        }

        public static DBInfo OpenDBInfo()
        {
            return OpenDBInfo(null);
        }

        public static DBInfo OpenDBInfo(string path)
        {
            return OpenDBInfoFromRegistry(path);
        }

        /// <summary>
        /// Returns null when the subkey is missing. A value that is absent comes back as a null
        /// property, and a non-string value makes its cast throw InvalidCastException.
        /// MaxConnection keeps its empty default, and the key is opened read-only.
        /// </summary>
        public static DBInfo OpenDBInfoFromRegistry(string path)
        {
            DBInfo dbInfo = null;

            if (string.IsNullOrEmpty(path))
            {
                path = defaultRegistryPath;
            }

            RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(path, false);
            if (parentKey != null)
            {
                dbInfo = new DBInfo();
                dbInfo.DatabaseHostName = (string)parentKey.GetValue("source");
                dbInfo.DatabaseName = (string)parentKey.GetValue("database");
                dbInfo.UserName = (string)parentKey.GetValue("user");
                dbInfo.Password = (string)parentKey.GetValue("userpwd");
                dbInfo.Provider = (string)parentKey.GetValue("provider");
                dbInfo.PageSize = (string)parentKey.GetValue("pagesize");
                parentKey.Close();
            }
            return dbInfo;
        }

        public static DBInfo OpenDBInfoFromXML(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = defaultPath;
            }
            if (!File.Exists(path))
            {
                throw new DBConfigStorageException("数据库连接配置文件不存在");
            }

            DBInfo dbInfo = new DBInfo();
            try
            {
                XmlDocument configDoc = new XmlDocument();
                // With no resolver, references in the file to external DTDs or entities are not
                // fetched.
                configDoc.XmlResolver = null;

                StringBuilder bld = new StringBuilder("");
                string line;
                using (StreamReader r = new StreamReader(path, Encoding.GetEncoding("GB2312")))
                {
                    // Lines are joined with nothing between them, so a value split over two lines
                    // is read as one run of text.
                    while (null != (line = r.ReadLine()))
                    {
                        bld.Append(line);
                    }
                }
                configDoc.LoadXml(bld.ToString());
                XmlElement root = configDoc.DocumentElement;
                // GetElementsByTagName searches every level below the root, and only the first
                // database element found is used.
                XmlNodeList list = root.GetElementsByTagName("database");
                if (list.Count == 0)
                {
                    // This is thrown inside the try, so the catch below wraps it again in a
                    // DBConfigStorageException with the same message.
                    throw new DBConfigStorageException("不能从配置文件中读取数据库配置");
                }

                XmlNodeList xmlNodes = list[0].ChildNodes;
                // Only these four child names are taken; databaseType and any others are skipped,
                // and a missing one leaves its property empty.
                foreach (XmlNode node in xmlNodes)
                {
                    if (node.Name.Equals("databaseHostName"))
                    {
                        dbInfo.DatabaseHostName = node.InnerText;
                    }
                    else if (node.Name.Equals("databaseName"))
                    {
                        dbInfo.DatabaseName = node.InnerText;
                    }
                    else if (node.Name.Equals("userName"))
                    {
                        dbInfo.UserName = node.InnerText;
                    }
                    else if (node.Name.Equals("password"))
                    {
                        dbInfo.Password = node.InnerText;
                    }
                }

                // Provider and PageSize are fixed here rather than read from the file.
                dbInfo.Provider = "sqloledb";
                dbInfo.PageSize = "30";

                return dbInfo;
            }
            catch (Exception e)
            {
                throw new DBConfigStorageException("不能从配置文件中读取数据库配置", e);
            }
        }
    }
}
