// An example caller of Melverel.MB.Common: database settings in the registry and in XML,
// ConfigInfo values on SQL Server, and the SMS service connection INI file.
using System;
using System.IO;
using System.Text;
using Melverel.MB.Common.DB;
using Melverel.MB.Common.NetworkConfig;
using Melverel.MB.Common.Security;
using Microsoft.Win32;

namespace Example
{
    /// <summary>
    /// Needs two arguments: a SQL Server as HOST,PORT whose ConfigInfo table already has URL,
    /// AgentPort and PWD rows (the SqlServerStub can serve one), and an install folder that already
    /// contains ufMobile/UFmobileClient.ini.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // A wrong argument count prints the usage and returns 2, before anything is written to
            // the registry or to disk.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono Example.exe HOST,PORT FOLDER");
                Console.WriteLine("  HOST,PORT  the SQL Server that holds the ConfigInfo table");
                Console.WriteLine("  FOLDER     the install folder, with ufMobile/UFmobileClient.ini in it");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);

            DBInfo dbInfo = new DBInfo();
            dbInfo.DatabaseHostName = args[0];
            dbInfo.DatabaseName = "mb";
            dbInfo.UserName = "sa";
            dbInfo.Password = "secret";
            dbInfo.PageSize = "30";
            // These settings are saved before the ConfigInfoAccess calls below, which reach the
            // server named by HOST,PORT through them, as in the tests.
            DBUtility.SaveDBInfo(dbInfo);
            // Reading the settings back means the printed string shows what survived the registry
            // round trip, not the object built above.
            dbInfo = DBUtility.OpenDBInfo();
            Console.WriteLine("registry: " + DBConnectionFactory.GetConnectionString(dbInfo));

            string xmlPath = Path.Combine(folder, "DataBaseConfig.xml");
            DBUtility.SaveDBInfoXML(dbInfo, xmlPath);
            // The connection string uses only host, database, user and password, so this line
            // should match the registry one even though the XML round trip returns Provider and
            // PageSize differently.
            Console.WriteLine("XML:      " + DBConnectionFactory.GetConnectionString(DBUtility.OpenDBInfoFromXML(xmlPath)));

            // SetKeyValue only updates rows that already exist, so a missing row would leave
            // nothing to print.
            ConfigInfoAccess.SetKeyValue("URL", EncryptMethod.None, "http://127.0.0.1:8080/sms", KeyType.STRING);
            ConfigInfoAccess.SetKeyValue("AgentPort", EncryptMethod.None, "3128", KeyType.INTEGER);
            ConfigInfoAccess.SetKeyValue("PWD", EncryptMethod.Base64, "secret", KeyType.STRING);
            PrintKey("URL", EncryptMethod.None);
            PrintKey("AgentPort", EncryptMethod.None);
            // Read with None, PWD shows its stored Base64 text; read with Base64 on the next line,
            // it is decoded back to "secret".
            PrintKey("PWD", EncryptMethod.None);
            PrintKey("PWD", EncryptMethod.Base64);
            // A key with no row gives null for both value and type, which PrintKey prints as
            // "null".
            PrintKey("NoSuchKey", EncryptMethod.None);

            // As an installer would: the registry names the install folder.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SMSNetworkConfigStorage.installLocationRegistryPath))
            {
                key.SetValue(SMSNetworkConfigStorage.keyValueName, folder);
            }
            // openConfigInfo finds the INI through the registry value set above, so without
            // ufMobile/UFmobileClient.ini in FOLDER it throws SMSNetworkConfigStorageException.
            SMSNetworkConfigInfo info = SMSNetworkConfigStorage.openConfigInfo();
            Console.WriteLine("INI:      URL=" + info.ServiceURL + " UID=" + info.UserID + " PWD=" + info.Password
                + " UseAgent=" + info.UseAgent + " AgentPWD=" + info.AgentPassword);
            info.UseAgent = "1";
            info.Password = "changed";
            // Saving changes only values on lines already in the file and writes the password
            // Base64-encoded, which the printout below shows.
            SMSNetworkConfigStorage.saveConfigInfo(info);
            Console.WriteLine("INI saved with UseAgent=1 and a new password:");
            Console.Write(File.ReadAllText(Path.Combine(folder, "ufMobile", "UFmobileClient.ini"), Encoding.GetEncoding("GB2312")));
            return 0;
        }

        static void PrintKey(string keyName, EncryptMethod encryptMethod)
        {
            string keyValue, keyType;
            ConfigInfoAccess.GetKeyValue(keyName, encryptMethod, out keyValue, out keyType);
            Console.WriteLine("ConfigInfo " + keyName + " (" + encryptMethod + "): "
                + (keyValue ?? "null") + " [" + (keyType ?? "null") + "]");
        }
    }
}
