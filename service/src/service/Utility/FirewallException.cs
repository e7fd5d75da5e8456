/*
 * Adds a TCP open port to the current Windows Firewall profile through the legacy COM firewall
 * manager, so the service port is reachable from any address. If the manager object can't be
 * created, the method returns without logging anything. Failures while building or adding the port
 * are logged with line breaks removed. No error reaches the caller.
 */
using System;

namespace service.Utility
{
    public class FirewallException
    {
        private const int servicePort_value = 9600;
        private const string servicePort_name = "IxlebexHubService";
        private const string firewallRule_description = "Allows communications between Ixlebex and IxlebexHubService";

        public static void Create()
        {                      
            NetFwTypeLib.INetFwMgr firewallManager = null;
            try
            {
                // The manager is created late-bound from its ProgID, so its type is resolved at
                // run time on the machine.
                Type fwMgr = Type.GetTypeFromProgID("HNetCfg.FwMgr");
                firewallManager = (NetFwTypeLib.INetFwMgr)Activator.CreateInstance(fwMgr);
            }
            catch (Exception ex)
            {
                //Error Creating Firewall Manager
                return;
            }
            try
            {
                NetFwTypeLib.INetFwProfile firewallProfile;
                NetFwTypeLib.INetFwOpenPort firewallPort;
                Type fwOpenPort = Type.GetTypeFromProgID("HNetCfg.FWOpenPort");
                firewallPort = (NetFwTypeLib.INetFwOpenPort)Activator.CreateInstance(fwOpenPort);
                // CurrentProfile is the profile active right now, and the port is added to that
                // profile only.
                firewallProfile = firewallManager.LocalPolicy.CurrentProfile;
                firewallPort.Scope = NetFwTypeLib.NET_FW_SCOPE_.NET_FW_SCOPE_ALL;
                firewallPort.Enabled = true;
                firewallPort.Protocol = NetFwTypeLib.NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                firewallPort.Name = servicePort_name;
                firewallPort.Port = servicePort_value;
                firewallProfile.GloballyOpenPorts.Add(firewallPort);
            }
            catch (Exception ex)
            {
                // The regex removes CRLF, a lone CR and a lone LF, so each entry stays on one log
                // line. A null message is first replaced by an empty string.
                Utilities.log("Message: " + System.Text.RegularExpressions.Regex.Replace(ex.Message != null ? ex.Message : "", @"\r\n?|\n", ""));
                Utilities.log("StackTrace: " + System.Text.RegularExpressions.Regex.Replace(ex.StackTrace != null ? ex.StackTrace : "", @"\r\n?|\n", ""));
                Utilities.log("InnerException: " + System.Text.RegularExpressions.Regex.Replace(ex.InnerException != null ? ex.InnerException.Message : "", @"\r\n?|\n", ""));
            }
            return;
        }
    }
}
