/*
 * Tests DBInfo round trips through the registry and through an XML file, and the connection string
 * DBConnectionFactory builds from given settings or from the registry. The registry tests write a
 * shared key, so test parallelization is turned off for the whole assembly. Sample has a host with
 * a port after a comma and a non-ASCII password, both of which must come back unchanged.
 */
using System.IO;
using Melverel.MB.Common.DB;
using Microsoft.Win32;
using Xunit;

// The registry key of the database settings is shared by every test that touches it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Melverel.MB.Common.Tests
{
    public class DBUtilityTests
    {
        static DBInfo Sample()
        {
            DBInfo dbInfo = new DBInfo();
            dbInfo.DatabaseHostName = "127.0.0.1,1433";
            dbInfo.DatabaseName = "mb";
            dbInfo.UserName = "sa";
            dbInfo.Password = "密码";
            dbInfo.PageSize = "20";
            return dbInfo;
        }

        [Fact]
        public void SettingsSavedToTheRegistryLoadBack()
        {
            DBUtility.SaveDBInfo(Sample());

            DBInfo loaded = DBUtility.OpenDBInfo();
            Assert.Equal("127.0.0.1,1433", loaded.DatabaseHostName);
            Assert.Equal("mb", loaded.DatabaseName);
            Assert.Equal("sa", loaded.UserName);
            Assert.Equal("密码", loaded.Password);
            Assert.Equal("20", loaded.PageSize);
            // Sample never sets Provider, and the registry round trip leaves it null.
            Assert.Null(loaded.Provider);
        }

        [Fact]
        public void AbsentRegistryKeyGivesNull()
        {
            // Deleting with throwOnMissing false makes the key absent whether or not it existed;
            // OpenDBInfoFromRegistry then gives null rather than throwing.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Melverel\Absent", false);
            Assert.Null(DBUtility.OpenDBInfoFromRegistry(@"SOFTWARE\Melverel\Absent"));
        }

        [Fact]
        public void ConnectionStringComesFromTheSettingsOrTheRegistry()
        {
            // Only host, database, user and password go into the string, plus a fixed 10-second
            // timeout; PageSize does not appear.
            const string expected = "server=127.0.0.1,1433;database=mb;uid=sa;pwd=密码;Connection Timeout=10;";
            Assert.Equal(expected, DBConnectionFactory.GetConnectionString(Sample()));

            DBUtility.SaveDBInfo(Sample());
            // The overload without arguments reads the settings just saved to the registry.
            Assert.Equal(expected, DBConnectionFactory.GetConnectionString());
            // The connection is never opened; DataSource is taken from its connection string.
            Assert.Equal("127.0.0.1,1433", DBConnectionFactory.GetConnection().DataSource);
        }

        [Fact]
        public void SettingsSavedAsXmlLoadBack()
        {
            string path = Path.GetTempFileName();
            DBUtility.SaveDBInfoXML(Sample(), path);

            DBInfo loaded = DBUtility.OpenDBInfoFromXML(path);
            Assert.Equal("127.0.0.1,1433", loaded.DatabaseHostName);
            Assert.Equal("mb", loaded.DatabaseName);
            Assert.Equal("sa", loaded.UserName);
            Assert.Equal("密码", loaded.Password);
            // The XML round trip does not carry Provider or PageSize: Sample's null and "20" come
            // back as "sqloledb" and "30".
            Assert.Equal("sqloledb", loaded.Provider);
            Assert.Equal("30", loaded.PageSize);
            File.Delete(path);
        }

        [Fact]
        public void MissingXmlFileOrDatabaseElementFails()
        {
            string path = Path.GetTempFileName();
            // GetTempFileName creates the file, so deleting it gives a path that surely does not
            // exist.
            File.Delete(path);
            Assert.Throws<DBConfigStorageException>(() => DBUtility.OpenDBInfoFromXML(path));

            // A well-formed file without a database element fails the same way as a missing file.
            File.WriteAllText(path, "<?xml version=\"1.0\" ?><config><other/></config>");
            Assert.Throws<DBConfigStorageException>(() => DBUtility.OpenDBInfoFromXML(path));
            File.Delete(path);
        }
    }
}
