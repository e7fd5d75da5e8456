using System;
using System.ServiceProcess;

namespace service.Utility
{
    /// <summary>
    /// Applies the command the console sends for the remote tool (ComputerModel.command_remote)
    /// to the remote tool's service: 1 starts it, 2 stops it, 3 restarts it.
    /// </summary>
    public class IxlebexRemoteCommands
    {
        /// <summary>
        /// Null when there is no command, true when it was applied, false when it failed or is
        /// unknown.
        /// </summary>
        public static bool? ApplyCommand(int command_remote, string description)
        {
            if (command_remote == 0)
                return null;
            try
            {
                ServiceController svc = varglobal.service_remote;
                switch (command_remote)
                {
                    case 1:
                        svc.Start();
                        svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                        return true;
                    case 2:
                        svc.Stop();
                        svc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        return true;
                    case 3:
                        svc.Stop();
                        svc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                        svc.Start();
                        svc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                        return true;
                    default:
                        Utilities.log("Unknown IR command: " + command_remote + " " + description);
                        return false;
                }
            }
            catch (Exception ex)
            {
                Utilities.log("IR command " + command_remote + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
