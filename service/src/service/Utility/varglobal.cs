using System;
using System.Management;
using System.ServiceProcess;
using System.Xml.Linq;
using service.ini;

namespace service.Utility
{
    /// <summary>
    /// State shared by the service's jobs, WCF operations and hub client. Paths are Windows-style,
    /// under CommonApplicationData.
    /// </summary>
    public static class varglobal
    {
        public static string default_ini_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\IxlebexHubService\IxlebexCA.ini";
        public static string default_log_filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\IxlebexHubService\IxlebexCA.log";
        public static IniFile ini = new IniFile(default_ini_path);

        // The remote tool's own ini files.
        public static string remote_inifile_path = IxlebexRemoteFunctions.ProgramFilesX86 + @"\IxlebexRemote\IxlebexRemote.ini";
        public static string remoteIViniPath = IxlebexRemoteFunctions.ProgramFiles + @"\IxlebexRemoteIV\IxlebexRemoteIV.ini";
        public static IniFile remote_ini;

        // WMI scopes queried by Disk.
        public static ManagementScope cimScope = new ManagementScope(@"\\.\root\cimv2");
        public static ManagementScope cimSecurityVolEncrScope = new ManagementScope(@"\\.\root\cimv2\Security\MicrosoftVolumeEncryption");

        /// <summary>Value name under HKLM\SOFTWARE\Ixlebex Console that CreateConsoleRegKey writes.</summary>
        public static string registryKeyConsoleGUID = "ID";
        public static string agentSVCversion = typeof(varglobal).Assembly.GetName().Version.ToString();
        public static string agent_current_release_version = "";
        public static string useBetaChannel = "NO";

        public static string access_token = "";
        public static string id_computer = "";
        public static string windowsMachineGuid = "";
        public static string result = "";
        public static bool isBlacklisted = false;
        public static int command_backup;
        public static int command_remote;

        // Hub watchdog.
        public static bool isReconnecting = false;
        public static int attemptNumber = 0;
        public static DateTime dt_lastHubRefresh = DateTime.Now;
        public static TimeSpan timespan_hubRefresh = TimeSpan.FromHours(12);

        // Remote tool state read by IxlebexRemoteFunctions.
        public static ServiceController service_remote;
        public static bool service_remote_ISinstalled = false;
        public static string installed_remote = "";
        public static string id_remote = "";
        public static string chka = "";
        public static string chln = "";
        public static string chfp = "";
        public static string chpv = "";
        public static string chga = "";
        public static string chco = "";
        public static string clac = "";
        public static string remote_viewonly = "0";

        // Health and inventory.
        public static service.ITFunctions.SystemInformation systemInformation;
        public static service.ITFunctions.SecurityStatus securityStatus;
        public static XElement disksLayout;
        public static bool diskFlag = false;
        public static string DiskAlert = "";
        public static bool ramFlag = false;
    }
}
