using System.Data.SqlClient;

namespace Melverel.MB.Common.DB
{
    public class DBConnectionFactory
    {

        public static SqlConnection GetConnection()
        {
            return new SqlConnection(GetConnectionString());
        }

        public static SqlConnection GetConnection(DBInfo dbInfo)
        {
            return new SqlConnection(GetConnectionString(dbInfo));
        }

        public static string GetConnectionString()
        {
            return GetConnectionString(null);
        }

        /// <summary>
        /// With no dbInfo, settings come from the registry. If the registry key is absent,
        /// OpenDBInfo returns null and the concatenation below throws NullReferenceException.
        /// </summary>
        public static string GetConnectionString(DBInfo dbInfo)
        {
            if (null == dbInfo)
            {
                dbInfo = DBUtility.OpenDBInfo();
            }
            
            // Values are placed unquoted, so a ';' in the password splits the connection string.
            // The timeout is fixed at 10 seconds.
            string connString = "server=" + dbInfo.DatabaseHostName
                + ";database=" + dbInfo.DatabaseName
                + ";uid=" + dbInfo.UserName
                + ";pwd=" + dbInfo.Password
                + ";Connection Timeout=10;";

            return connString;
        }
    }
}
