using System.Linq;
using System.Threading.Tasks;
using BelroZa.WindowsService;
using Microsoft.AspNet.SignalR.Client;
using service.Utility;
using SignalRClientConsole.HubClients;
using Xunit;

namespace IxlebexCA.Tests
{
    [Collection("agent")]
    public class HubAndJobTests
    {
        private readonly AgentFixture agent;
        private readonly IHS_InterfaceService service = new IHS_InterfaceService();

        public HubAndJobTests(AgentFixture agent)
        {
            this.agent = agent;
            agent.Reset();
        }

        private bool HubGot(string call)
        {
            lock (agent.Console.Hub.Calls) return agent.Console.Hub.Calls.Contains(call);
        }

        [Fact]
        public async Task RTMessageReturnsTheHubsAnswerAndRTMReachesIt()
        {
            BelroZaService.hubClient = null;
            Assert.Equal("ConsoleHub received: hello", await service.RTMessage("hello"));
            service.RTM("GardeLin restarted successfully.");
            Assert.True(HubGot("SendRTM(GardeLin restarted successfully.)"));
        }

        [Fact]
        public async Task RTMessageAnswersErrWhenNothingListens()
        {
            BelroZaService.hubClient = null;
            varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "webconsole_uri", "http://127.0.0.1:18099/");
            Assert.Equal("ERR", await service.RTMessage("hello"));
            BelroZaService.hubClient = null;
        }

        [Fact]
        public void WatchdogStartsAHubFoundDisconnected()
        {
            BelroZaService.hubClient = new MyHubClient();
            BelroZaService.hubClient.CloseHub();
            Assert.Equal(ConnectionState.Disconnected, BelroZaService.hubClient.State);
            int connects = agent.Console.Hub.ConnectCount;

            // A tick that comes while another tick is reconnecting leaves that reconnect's guard set.
            varglobal.isReconnecting = true;
            BelroZaService.CheckHubStatus(null);
            Assert.True(varglobal.isReconnecting);
            Assert.Equal(connects, agent.Console.Hub.ConnectCount);
            varglobal.isReconnecting = false;

            BelroZaService.CheckHubStatus(null);
            Assert.Equal(ConnectionState.Connected, BelroZaService.hubClient.State);
            Assert.Equal(connects + 1, agent.Console.Hub.ConnectCount);
        }

        [Fact]
        public async Task PostRemoteReportsTheRemoteToolAndRefreshesThePage()
        {
            Assert.Equal("NOPCID", await service.PostRemote("x"));
            string id = await agent.Register();
            BelroZaService.hubClient = new MyHubClient();
            Assert.Equal("OK", await service.PostRemote("x"));
            Assert.Equal("0", (string)agent.Console.Computers[id]["connected_remote"]);
            Assert.True(HubGot("RefreshPage(" + id + ")"));
        }

        [Fact]
        public async Task KeepAliveJobReportsAndRecordsHealth()
        {
            string id = await agent.Register();
            agent.Console.CurrentAgentVersion = varglobal.agentSVCversion;
            BelroZaService.hubClient = null;
            await new IDGJob().Execute(null);
            lock (agent.Console.Requests) Assert.Contains("PUT api/computers/keepalive/" + id, agent.Console.Requests);
            Assert.Equal("yes", varglobal.ini.IniReadValue("UPDATE", "isUpdated", ""));
            Assert.Equal(varglobal.ramFlag.ToString(), varglobal.ini.IniReadValue("SYS_HEALTH", "MEM_OL", ""));
            Assert.Equal("<Disks />", agent.Console.SysInfo[id]["disks"]);
            Assert.NotNull(BelroZaService.hubClient);

            agent.Console.CurrentAgentVersion = "2.0.0.0";
            await new IDGJob().Execute(null);
            Assert.Equal("no", varglobal.ini.IniReadValue("UPDATE", "isUpdated", ""));
        }

        [Fact]
        public async Task KeepAliveJobBlacklistsOnStatus99()
        {
            string id = await agent.Register();
            agent.Console.Computers[id]["status"] = "99";
            await new IDGJob().Execute(null);
            Assert.Equal("BL", varglobal.ini.IniReadValue("IHS_REFRESH", "status", ""));
            Assert.Empty(varglobal.ini.GetEntryNames("ACCESS"));
            Assert.Contains("Errors in disabling service due to blacklist.", agent.Log());
            Assert.False(agent.Console.SysInfo.ContainsKey(id));
        }
    }
}
