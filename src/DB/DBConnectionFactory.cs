/*
 * Builds unopened SQL Server connections and their connection strings from a DBInfo, reading the
 * registry through DBUtility.OpenDBInfo when none is given; callers open and close the connection
 * themselves.
 */
using System.Text;
using System.Data.Common;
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

        public static string GetConnectionString(DBInfo dbInfo)
        {
            // The registry key must exist: OpenDBInfo returns null when it is absent, and reading
            // DatabaseHostName from null then throws NullReferenceException.
            if (null == dbInfo)
            {
                dbInfo = DBUtility.OpenDBInfo();
            }
            
            // Values are quoted where they need it, so a ';' or a quote stays inside the password.
            // The timeout is fixed at 10 seconds.
            StringBuilder connString = new StringBuilder();
            DbConnectionStringBuilder.AppendKeyValuePair(connString, "server", dbInfo.DatabaseHostName);
            DbConnectionStringBuilder.AppendKeyValuePair(connString, "database", dbInfo.DatabaseName);
            DbConnectionStringBuilder.AppendKeyValuePair(connString, "uid", dbInfo.UserName);
            DbConnectionStringBuilder.AppendKeyValuePair(connString, "pwd", dbInfo.Password);
            // For host h, database d, user u and password p the result is
            // server=h;database=d;uid=u;pwd=p;Connection Timeout=10;.
            connString.Append(";Connection Timeout=10;");

            return connString.ToString();
        }
    }
}
