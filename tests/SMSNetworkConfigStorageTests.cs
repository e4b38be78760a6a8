/*
 * Tests loading and saving the SMS service INI file, which SMSNetworkConfigStorage finds through a
 * registry value naming the install folder. Each test gets its own random temporary folder,
 * written into that registry value by the constructor before any call; Dispose deletes the folder
 * and the file in it. The tests pin that passwords are Base64 in the file and plain in
 * SMSNetworkConfigInfo, that an undecodable password loads as empty, and that saving rewrites only
 * values of lines already present.
 */
using System;
using System.IO;
using Melverel.MB.Common.NetworkConfig;
using Microsoft.Win32;
using Xunit;

namespace Melverel.MB.Common.Tests
{
    public class SMSNetworkConfigStorageTests : IDisposable
    {
        readonly string installDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string iniPath;

        public SMSNetworkConfigStorageTests()
        {
            // As an installer would: the install folder goes into the registry, the file into its
            // ufMobile folder.
            Directory.CreateDirectory(Path.Combine(installDir, "ufMobile"));
            iniPath = Path.Combine(installDir, "ufMobile", "UFmobileClient.ini");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SMSNetworkConfigStorage.installLocationRegistryPath))
            {
                key.SetValue(SMSNetworkConfigStorage.keyValueName, installDir);
            }
        }

        public void Dispose()
        {
            Directory.Delete(installDir, true);
        }

        void WriteIni()
        {
            // AgentPWD is not valid Base64, and the load test expects it as an empty string.
            File.WriteAllLines(iniPath, new[] {
                "[SERVER]",
                "# the WWW service",
                "URL=http://127.0.0.1/sms?page=1",
                "CompanyID=001",
                "UID=admin",
                "PWD=w9zC6w==",
                "Extra=kept",
                "[AGENT]",
                "UseAgent=0",
                "AgentPWD=not base64!",
                "SliceSpan=1024",
            });
        }

        [Fact]
        public void LoadsTheFileNamedInTheRegistry()
        {
            WriteIni();

            SMSNetworkConfigInfo info = SMSNetworkConfigStorage.openConfigInfo();
            Assert.Equal("http://127.0.0.1/sms?page=1", info.ServiceURL);
            Assert.Equal("001", info.CompanyID);
            Assert.Equal("admin", info.UserID);
            Assert.Equal("密码", info.Password);
            Assert.Equal("0", info.UseAgent);
            // EncryptUtils.DecodeBase64 throws FormatException on this text, yet openConfigInfo
            // gives "": the failure is absorbed while loading.
            Assert.Equal("", info.AgentPassword);
            Assert.Equal("1024", info.SliceSpan);
        }

        [Fact]
        public void SavesInPlaceKeepingCommentsAndUnknownKeys()
        {
            WriteIni();
            SMSNetworkConfigInfo info = SMSNetworkConfigStorage.openConfigInfo();
            info.Password = "新密码";
            info.UseAgent = "1";
            // The file has no AgentIP line, and the expected lines below show none is added.
            info.AgentIP = "127.0.0.2";

            SMSNetworkConfigStorage.saveConfigInfo(info);

            // Line order, the comment line and the unknown Extra key all survive; PWD is written
            // re-encoded and AgentPWD as the empty value it loaded as.
            Assert.Equal(new[] {
                "[SERVER]",
                "# the WWW service",
                "URL=http://127.0.0.1/sms?page=1",
                "CompanyID=001",
                "UID=admin",
                "PWD=0MLD3MLr",
                "Extra=kept",
                "[AGENT]",
                "UseAgent=1",
                "AgentPWD=",
                "SliceSpan=1024",
            }, File.ReadAllLines(iniPath));
            // Loading again decodes the new password, so saving and loading agree on the encoding.
            Assert.Equal("新密码", SMSNetworkConfigStorage.openConfigInfo().Password);
        }

        [Fact]
        public void MissingFileFails()
        {
            // The constructor made the folder but no file was written, so loading fails with this
            // exception.
            Assert.Throws<SMSNetworkConfigStorageException>(() => SMSNetworkConfigStorage.openConfigInfo());
        }
    }
}
