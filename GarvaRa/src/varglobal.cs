using System;
using System.Reflection;
using System.ServiceProcess;
using BelroZa_ConsoleGUI;
using Microsoft.Win32;
using service.ini;

namespace GarvaRa
{
    /// <summary>
    /// GardeLin's state. The settings file is the one the service writes.
    /// </summary>
    public static class varglobal
    {
        public const string service_name = "QuadaLio";
        public static string IxlebexHubServiceProgramData_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\IxlebexHubService\";
        public static string default_ini_path = IxlebexHubServiceProgramData_path + "IxlebexCA.ini";
        public static string default_log_filename = IxlebexHubServiceProgramData_path + "GardeLin.log";
        public static IniFile ini;

        /// <summary>The service's controller, null while it is not installed.</summary>
        public static ServiceController sc;
        public static RegistryKey rkApp = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        public static string registryKeyAppName = "GardeLin";
        public static string application_version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static string computer_name = Environment.MachineName;

        public static bool starting;
        public static bool isVerySilent;
        public static bool first_run;
        public static bool skip_setup;
        public static bool use_proxy;
        public static bool use_credentials_proxy;
        public static bool useBetaChannel;
        public static bool installation_flag;

        public static string access_token;
        public static string license;
        public static string default_admin;
        public static string IsRegistered;
        public static string pc_status;
        public static string id_computer;
        public static string id_workgroup;
        public static string wg_name;
        public static string pc_notes;
        public static string isUpdated;
        public static string service_status;
        public static string service_laststart;
        public static string service_laststop;
        public static string error_data;
        public static string proxy_address;
        public static string proxy_port;
        public static int update_progress;
        public static string update_bytesTransf;

        // Fast deploy: a registration with a licence, workgroup and notes given in advance.
        public static bool fast_deploy;
        public static string fastDeployLicense;
        public static string fastDeployWorkgroup;
        public static string fastDeployNotes;

        static varglobal()
        {
            Utilities.IsServiceInstalled(service_name);
        }
    }
}
