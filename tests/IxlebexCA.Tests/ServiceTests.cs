using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using BelroZa.WindowsService;
using service.ini;
using Xunit;

namespace IxlebexCA.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Opens IHS_InterfaceService on the endpoint of the service's own IxlebexCAsvc.exe.config,
        /// read directly rather than through the test process's configuration.
        /// </summary>
        private class ServiceConfigHost : ServiceHost
        {
            public ServiceConfigHost() : base(typeof(IHS_InterfaceService))
            {
            }

            protected override void ApplyConfiguration()
            {
                var map = new ExeConfigurationFileMap { ExeConfigFilename = typeof(IHS_InterfaceService).Assembly.Location + ".config" };
                var model = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None));
                // Built from the file alone: under the test runner Mono's own lookup
                // (LoadConfigurationSection) sometimes reads another configuration and finds
                // neither the service nor its behavior.
                ServiceElement service = model.Services.Services.Cast<ServiceElement>().Single(e => e.Name == typeof(IHS_InterfaceService).FullName);
                foreach (ServiceEndpointElement endpoint in service.Endpoints)
                {
                    var binding = new NetTcpBinding();
                    model.Bindings.NetTcpBinding.Bindings.Cast<NetTcpBindingElement>().Single(b => b.Name == endpoint.BindingConfiguration).ApplyConfiguration(binding);
                    AddServiceEndpoint(endpoint.Contract, binding, new Uri(new Uri(service.Host.BaseAddresses[0].BaseAddress), endpoint.Address));
                }
            }
        }

        [Fact]
        public void EndpointFromServiceConfigurationAnswersArithmetic()
        {
            var host = new ServiceConfigHost();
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
