/*
 * Tests ConfigInfoAccess against a fresh SqlServerStub, loaded from DB/ConfigInfo.sql beside the
 * test binaries and listening on a free port. The constructor saves registry database settings
 * naming that port, which is how the calls under test find the stub, and Dispose stops it. The
 * tests pin that values are only updated in existing rows, that Base64 values are stored encoded,
 * and that failures come back as nulls rather than exceptions.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Melverel.MB.Common.DB;
using Melverel.MB.Common.Security;
using Stubs;
using Xunit;

namespace Melverel.MB.Common.Tests
{
    public class ConfigInfoAccessTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own in-memory database
        /// and never sees rows another test changed or a table it dropped.
        /// </summary>
        readonly SqlServerStub server = new SqlServerStub(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DB", "ConfigInfo.sql"));

        public ConfigInfoAccessTests()
        {
            DBInfo dbInfo = new DBInfo();
            dbInfo.DatabaseHostName = "127.0.0.1," + server.Port;
            dbInfo.DatabaseName = "mb";
            dbInfo.UserName = "sa";
            dbInfo.Password = "secret";
            DBUtility.SaveDBInfo(dbInfo);
        }

        public void Dispose()
        {
            server.Stop();
        }

        static string[] Get(string keyName, EncryptMethod encryptMethod)
        {
            string keyValue, keyType;
            ConfigInfoAccess.GetKeyValue(keyName, encryptMethod, out keyValue, out keyType);
            return new[] { keyValue, keyType };
        }

        [Fact]
        public void SetThenGetPlainValue()
        {
            ConfigInfoAccess.SetKeyValue("URL", EncryptMethod.None, "http://127.0.0.1/sms?page=1", KeyType.STRING);
            // KeyType.STRING comes back as the type text "String".
            Assert.Equal(new[] { "http://127.0.0.1/sms?page=1", "String" }, Get("URL", EncryptMethod.None));
        }

        [Fact]
        public void Base64ValueIsStoredEncoded()
        {
            ConfigInfoAccess.SetKeyValue("PWD", EncryptMethod.Base64, "密码", KeyType.STRING);
            // Read with None, the stored text is returned as it is, which is the encoded form;
            // read with Base64, it is decoded back to the original.
            Assert.Equal(new[] { "w9zC6w==", "String" }, Get("PWD", EncryptMethod.None));
            Assert.Equal(new[] { "密码", "String" }, Get("PWD", EncryptMethod.Base64));
        }

        [Fact]
        public void EmptyTypeIsStoredAsString()
        {
            // An empty type argument is stored as "String", the same as KeyType.STRING.
            ConfigInfoAccess.SetKeyValue("CompanyID", EncryptMethod.None, "7", "");
            Assert.Equal(new[] { "7", "String" }, Get("CompanyID", EncryptMethod.None));
        }

        [Fact]
        public void NameWithoutRowIsNeitherAddedNorRead()
        {
            // SetKeyValue never inserts: with no matching row nothing is written, so the read
            // gives null value and null type, as does an empty name.
            ConfigInfoAccess.SetKeyValue("NoSuchKey", EncryptMethod.None, "x", KeyType.STRING);
            Assert.Equal(new string[] { null, null }, Get("NoSuchKey", EncryptMethod.None));
            Assert.Equal(new string[] { null, null }, Get("", EncryptMethod.None));
        }

        [Fact]
        public void DatabaseErrorGivesNulls()
        {
            using (SqlConnection cn = DBConnectionFactory.GetConnection())
            {
                cn.Open();
                // After the table is dropped the select fails on the server, and GetKeyValue
                // reports that as two nulls instead of throwing.
                new SqlCommand("drop table ConfigInfo", cn).ExecuteNonQuery();
            }
            Assert.Equal(new string[] { null, null }, Get("URL", EncryptMethod.None));
        }
    }
}
