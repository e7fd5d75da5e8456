using System;
using System.IO;
using System.Threading.Tasks;
using BelroZa.WindowsService;
using service.ini;
using service.Utility;
using WebConsoleStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxlebexCA.Tests
{
    /// <summary>
    /// A fresh settings file and log per test, and the stand-in web console on loopback, with
    /// the agent pointed at it and logged in the way LicenseLogin stores a token.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public const string ConsoleUri = "http://127.0.0.1:18085/";
        public readonly WebConsole Console;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "ixlebex-tests-" + Guid.NewGuid().ToString("N"));

        public AgentFixture()
        {
            Directory.CreateDirectory(Folder);
            Console = new WebConsole(ConsoleUri);
            Console.Start();
        }

        /// <summary>
        /// New settings file with the console's address and an access token encrypted with the
        /// key WebConsoleClient decrypts with.
        /// </summary>
        public void Reset(string token = "test-token")
        {
            varglobal.ini = new IniFile(Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".ini"));
            varglobal.default_log_filename = Path.Combine(Folder, "agent.log");
            File.Delete(varglobal.default_log_filename);
            varglobal.access_token = "";
            varglobal.isBlacklisted = false;
            varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "webconsole_uri", ConsoleUri);
            string guid = Utilities.CreateConsoleRegKey();
            varglobal.ini.IniWriteValue("ACCESS", "Token", EncryptHashClass.AES128_Encrypt(token, "CRYPTING_KEY_PLACEHOLDER" + guid.Replace("-", "")));
            varglobal.ini.IniWriteValue("ACCESS", "license", "LICENSE-1");
        }

        /// <summary>
        /// Registers this PC in the workgroup Office through the WCF operations; returns its id.
        /// </summary>
        public async Task<string> Register()
        {
            var service = new IHS_InterfaceService();
            await service.PutComputerInWg("Office", "1");
            Assert.Equal("Created", await service.PostComputer());
            varglobal.ini.IniWriteValue("ACCESS", "Registered", "YES");
            return varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
        }

        public string Log()
        {
            return File.Exists(varglobal.default_log_filename) ? File.ReadAllText(varglobal.default_log_filename) : "";
        }

        public void Dispose()
        {
            Console.Stop();
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
