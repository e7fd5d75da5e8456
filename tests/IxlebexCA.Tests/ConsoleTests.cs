using System.Linq;
using System.Threading.Tasks;
using BelroZa.WindowsService;
using service.Utility;
using Xunit;

namespace IxlebexCA.Tests
{
    /// <summary>
    /// The WCF operations as the dispatcher calls them, against the stand-in web console.
    /// </summary>
    [Collection("agent")]
    public class ConsoleTests
    {
        private readonly AgentFixture agent;
        private readonly IHS_InterfaceService service = new IHS_InterfaceService();

        public ConsoleTests(AgentFixture agent)
        {
            this.agent = agent;
            agent.Reset();
        }

        private int ApiRequests()
        {
            lock (agent.Console.Requests) return agent.Console.Requests.Count(r => r.Contains(" api/"));
        }

        private int Count(string request)
        {
            lock (agent.Console.Requests) return agent.Console.Requests.Count(r => r == request);
        }

        [Fact]
        public async Task LoginIsRefusedAndNothingIsStored()
        {
            string token = varglobal.ini.IniReadValue("ACCESS", "Token", "");
            Assert.Equal("BadRequest", await service.Login("LICENSE-2"));
            Assert.Equal(token, varglobal.ini.IniReadValue("ACCESS", "Token", ""));
            Assert.Equal("", varglobal.ini.IniReadValue("ACCESS", "Logged", ""));
            Assert.Equal("", varglobal.access_token);
            Assert.Contains("error=invalid_grant", agent.Log());
        }

        [Fact]
        public async Task PostComputerRegistersThisPc()
        {
            string id = await agent.Register();
            Assert.NotEqual("", id);
            Assert.Equal(Utilities.GetMachineGuid(), (string)agent.Console.Computers[id]["machine_guid"]);
            Assert.Equal("Office", varglobal.ini.IniReadValue("SETTINGS", "wg_name", ""));
            // The console knows the PC by its machine guid the second time.
            Assert.Equal("OK", await service.PostComputer());
            Assert.Equal(id, varglobal.ini.IniReadValue("SETTINGS", "id_computer", ""));
        }

        [Fact]
        public async Task WorkgroupCallsStoreWhatTheyReceive()
        {
            string id = await agent.Register();
            string wg = varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "");
            Assert.Equal("OK", await service.PutComputerInWg("office", "0"));

            Assert.Equal("NoContent", await service.ChangeWorkGroupName(wg, "Main office"));
            Assert.Equal("Main office", varglobal.ini.IniReadValue("SETTINGS", "wg_name", ""));
            varglobal.ini.IniWriteValue("SETTINGS", "wg_name", null);
            Assert.Equal("OK", await service.GetWorkgroup(wg));
            Assert.Equal("Main office", varglobal.ini.IniReadValue("SETTINGS", "wg_name", ""));
            Assert.Equal("active", varglobal.ini.IniReadValue("SETTINGS", "wg_status", ""));

            Assert.Equal("OK", await service.RemoveComputerFromWg("Lab", id));
            Assert.Equal("Lab", varglobal.ini.IniReadValue("SETTINGS", "wg_name", ""));
            varglobal.ini.IniWriteValue("SETTINGS", null, null);
            Assert.Equal("OK", await service.GetComputer(id));
            Assert.Equal("Lab", varglobal.ini.IniReadValue("SETTINGS", "wg_name", ""));
            Assert.Equal(id, varglobal.ini.IniReadValue("SETTINGS", "id_computer", ""));

            agent.Console.Workgroups[wg]["status"] = "inactive";
            Assert.Equal("NotFound", await service.PutComputerInWg("Main office", "0"));
            Assert.Equal("NotFound", await service.GetWorkgroup("999"));
        }

        [Fact]
        public async Task BadRequestIsLoggedThroughCreateApiException()
        {
            Assert.Equal("BadRequest", await service.PutComputerInWg("", "1"));
            Assert.Contains("BadRequest: The wg_name field is required.", agent.Log());
        }

        [Fact]
        public async Task PostBackupForwardsAWellFormedCallOnly()
        {
            await agent.Register();
            string[] fields = Enumerable.Range(0, 13).Select(i => "f" + i).ToArray();
            fields[0] = Utilities.HashMD5(fields[5] + "5" + fields[12]);
            string call = string.Join("|", fields);

            Assert.Equal("OK", await service.PostBackup(EncryptHashClass.AES128_Encrypt(call, "<AES_KEY>")));
            string forwarded = EncryptHashClass.AES128_Decrypt(agent.Console.LastBackupCall, "<AES_KEY>");
            Assert.StartsWith(call + "|" + Utilities.GetMachineGuid() + "|", forwarded);
            Assert.EndsWith("|Office|LICENSE-1|" + varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", ""), forwarded);

            agent.Console.LastBackupCall = null;
            fields[0] = "forged";
            Assert.Equal("Unauthorized", await service.PostBackup(EncryptHashClass.AES128_Encrypt(string.Join("|", fields), "<AES_KEY>")));
            Assert.Null(agent.Console.LastBackupCall);
        }

        [Fact]
        public async Task JobsAndBackupRefresh()
        {
            Assert.Equal("PC_NOT_REGISTERED", await service.PutJob("job-1", "daily"));
            varglobal.ini.IniWriteValue("ACCESS", "Registered", "YES");
            Assert.Equal("ID_COMPUTER_MISSING", await service.PutJob("job-1", "daily"));

            await agent.Register();
            Assert.Equal("NoContent", await service.PutJob("job-1", "daily"));
            Assert.Equal("OK", await service.IB_Refresh("{\"jobs\":1}"));
            Assert.Equal("0|daily", varglobal.ini.IniReadValue("IB_JOBS", "job-1", ""));
            Assert.Equal("0", varglobal.ini.IniReadValue("IHS_REFRESH", "command_backup", ""));
        }

        [Fact]
        public async Task PTaskSendsKeepAliveAndSystemInfo()
        {
            string id = await agent.Register();
            agent.Console.CurrentAgentVersion = "9.9.9.9";
            await service.PTask();
            Assert.Equal(1, Count("PUT api/computers/keepalive/" + id));
            Assert.Equal("9.9.9.9", varglobal.ini.IniReadValue("UPDATE", "agent_current_version", ""));
            Assert.Equal("active", varglobal.ini.IniReadValue("IHS_REFRESH", "status", ""));
            Assert.Equal(varglobal.ramFlag.ToString(), agent.Console.SysInfo[id]["mem_ol"]);
        }

        [Fact]
        public async Task UnauthorizedCallLogsInAgainAndRetriesOnce()
        {
            string id = await agent.Register();
            // A token that decrypts to nothing: the request carries no bearer token.
            agent.Reset("");
            varglobal.ini.IniWriteValue("SETTINGS", "id_computer", id);
            int logins = Count("POST token");
            Assert.Equal("Unauthorized", await service.GetComputer(id));
            Assert.Equal(logins + 1, Count("POST token"));
        }

        [Fact]
        public async Task GetCreatesTheSampleUser()
        {
            Assert.Equal("Created", await service.Get());
        }

        [Fact]
        public async Task EveryOperationAnswersBlacklisted()
        {
            varglobal.ini.IniWriteValue("IHS_REFRESH", "status", "BL");
            int requests = ApiRequests();
            var answers = new[]
            {
                await service.Get(), await service.Login("L"), await service.PostBackup("x"), await service.PostRemote("x"),
                await service.GetComputer("1"), await service.PostComputer(), await service.GetWorkgroup("1"),
                await service.ChangeWorkGroupName("1", "n"), await service.PutComputerInWg("n", "1"),
                await service.RemoveComputerFromWg("n", "1"), await service.IB_Refresh("x"), await service.PutJob("j", "s")
            };
            Assert.All(answers, a => Assert.Equal("BLACKLISTED", a));
            Assert.Equal(requests, ApiRequests());
        }
    }
}
