using System;
using System.IO;
using System.ServiceModel;
using BelroZa.WindowsService;
using service.ini;
using Xunit;

namespace IxlebexCA.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void EndpointFromServiceConfigurationAnswersArithmetic()
        {
            // The test runs with the service's App.config.
            Assert.NotNull(System.Configuration.ConfigurationManager.GetSection("system.serviceModel/services"));
            var host = new ServiceHost(typeof(IHS_InterfaceService));
            host.Open();
            try
            {
                var factory = new ChannelFactory<IHS_Interface>(new NetTcpBinding(SecurityMode.None),
                    new EndpointAddress("net.tcp://localhost:9600/BelroZa/service"));
                IHS_Interface client = factory.CreateChannel();
                Assert.Equal(5, client.Add(2, 3));
                Assert.Equal(2.5, client.Divide(5, 2));
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void IniFileRules()
        {
            var ini = new IniFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini"));
            Assert.Equal("dflt", ini.IniReadValue("SETTINGS", "id_computer", "dflt"));

            ini.IniWriteValue("SETTINGS", "id_computer", "7");
            ini.IniWriteValue("SETTINGS", "wg_name", "Office");
            ini.IniWriteValue("ACCESS", "Token", "abc");
            ini.IniWriteValue("settings", "ID_COMPUTER", "8");
            Assert.Equal("8", ini.IniReadValue("SETTINGS", "id_computer", ""));
            Assert.Equal(new[] { "ID_COMPUTER", "wg_name" }, ini.GetEntryNames("SETTINGS"));

            ini.IniWriteValue("SETTINGS", "wg_name", null);
            Assert.Equal("gone", ini.IniReadValue("SETTINGS", "wg_name", "gone"));
            Assert.Equal("8", ini.IniReadValue("SETTINGS", "id_computer", ""));

            ini.IniWriteValue("ACCESS", null, null);
            Assert.Empty(ini.GetEntryNames("ACCESS"));
            Assert.Equal("8", ini.IniReadValue("SETTINGS", "id_computer", ""));
            Assert.Equal("[SETTINGS]\r\nID_COMPUTER=8\r\n", File.ReadAllText(ini.path));
        }

        [Fact]
        public void EncryptionRoundTrips()
        {
            var crypto = new EncryptHashClass();
            Assert.Equal("payload|1", EncryptHashClass.AES128_Decrypt(EncryptHashClass.AES128_Encrypt("payload|1", "pw"), "pw"));
            Assert.Equal("payload|2", crypto.Decrypt(crypto.Encrypt("payload|2")));
            Assert.Equal("payload|3", crypto.DecryptTripleDES(crypto.EncryptTripleDES("payload|3")));
            Assert.Equal("payload|4", crypto.DecryptString128Bit(crypto.EncryptString128Bit("payload|4")));
            Assert.NotEqual("payload|1", EncryptHashClass.AES128_Encrypt("payload|1", "pw"));
        }

        [Fact]
        public void HashesGiveKnownAnswers()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EncryptHashClass.HashStrMD5("abc"));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", EncryptHashClass.HashStringSha1("abc"));
        }
    }
}
