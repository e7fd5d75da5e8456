using System.Drawing;
using System.Globalization;
using System.Resources;

namespace GarvaRa.Properties
{
    /// <summary>
    /// GardeLin's texts (Resources.resx, in English) and its tray icon.
    /// </summary>
    internal class Resources
    {
        internal static readonly ResourceManager ResourceManager = new ResourceManager("GarvaRa.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>The language the texts are looked up in; App sets it from the settings.</summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>A blank placeholder icon.</summary>
        internal static Icon GardeLin => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("GarvaRa.Resources.GardeLin.ico"));

        internal static string MboxHead_resetButton_dialog => ResourceManager.GetString("MboxHead_resetButton_dialog", Culture);
        internal static string MboxHeader_connection_OK => ResourceManager.GetString("MboxHeader_connection_OK", Culture);
        internal static string MboxHeader_error_connection => ResourceManager.GetString("MboxHeader_error_connection", Culture);
        internal static string MboxHeader_error_critical => ResourceManager.GetString("MboxHeader_error_critical", Culture);
        internal static string MboxHeader_error_joinconsole => ResourceManager.GetString("MboxHeader_error_joinconsole", Culture);
        internal static string MboxHeader_error_service_installation => ResourceManager.GetString("MboxHeader_error_service_installation", Culture);
        internal static string MboxText_connectionresult_OK => ResourceManager.GetString("MboxText_connectionresult_OK", Culture);
        internal static string MboxText_error_connection => ResourceManager.GetString("MboxText_error_connection", Culture);
        internal static string MboxText_error_connectionWebConsole => ResourceManager.GetString("MboxText_error_connectionWebConsole", Culture);
        internal static string MboxText_error_connectionWebConsole_service => ResourceManager.GetString("MboxText_error_connectionWebConsole_service", Culture);
        internal static string MboxText_error_critical => ResourceManager.GetString("MboxText_error_critical", Culture);
        internal static string MboxText_error_invalidLicenseOrWorkgroup => ResourceManager.GetString("MboxText_error_invalidLicenseOrWorkgroup", Culture);
        internal static string MboxText_error_joiningconsole_BL => ResourceManager.GetString("MboxText_error_joiningconsole_BL", Culture);
        internal static string MboxText_error_licenseNotFound => ResourceManager.GetString("MboxText_error_licenseNotFound", Culture);
        internal static string MboxText_error_serviceInstallation => ResourceManager.GetString("MboxText_error_serviceInstallation", Culture);
        internal static string MboxText_error_startingservice => ResourceManager.GetString("MboxText_error_startingservice", Culture);
        internal static string MboxText_pc_maxnumber_computers => ResourceManager.GetString("MboxText_pc_maxnumber_computers", Culture);
        internal static string MboxText_pc_registration_Created => ResourceManager.GetString("MboxText_pc_registration_Created", Culture);
        internal static string MboxText_pc_registration_Joined => ResourceManager.GetString("MboxText_pc_registration_Joined", Culture);
        internal static string MboxText_pc_registration_error => ResourceManager.GetString("MboxText_pc_registration_error", Culture);
        internal static string MboxText_resetButton_dialog => ResourceManager.GetString("MboxText_resetButton_dialog", Culture);
        internal static string MboxText_wg_inactive => ResourceManager.GetString("MboxText_wg_inactive", Culture);
        internal static string agent_version_outOfDate_balloon => ResourceManager.GetString("agent_version_outOfDate_balloon", Culture);
        internal static string genericLabel_criticalError => ResourceManager.GetString("genericLabel_criticalError", Culture);
        internal static string pcstatus_valueJoined => ResourceManager.GetString("pcstatus_valueJoined", Culture);
        internal static string pcstatus_valueNotJoined => ResourceManager.GetString("pcstatus_valueNotJoined", Culture);
        internal static string registerLabel_error_connection => ResourceManager.GetString("registerLabel_error_connection", Culture);
        internal static string registerLabel_invalid_license_wg => ResourceManager.GetString("registerLabel_invalid_license_wg", Culture);
        internal static string registerLabel_license_notfound => ResourceManager.GetString("registerLabel_license_notfound", Culture);
        internal static string registerLabel_login_OK => ResourceManager.GetString("registerLabel_login_OK", Culture);
        internal static string registerLabel_pc_blacklisted => ResourceManager.GetString("registerLabel_pc_blacklisted", Culture);
        internal static string registerLabel_pc_created => ResourceManager.GetString("registerLabel_pc_created", Culture);
        internal static string registerLabel_pc_identification => ResourceManager.GetString("registerLabel_pc_identification", Culture);
        internal static string registerLabel_pc_joining => ResourceManager.GetString("registerLabel_pc_joining", Culture);
        internal static string registerLabel_serviceInstall_error => ResourceManager.GetString("registerLabel_serviceInstall_error", Culture);
        internal static string registerLabel_serviceInstall_resultKO => ResourceManager.GetString("registerLabel_serviceInstall_resultKO", Culture);
        internal static string registerLabel_serviceInstall_resultOK => ResourceManager.GetString("registerLabel_serviceInstall_resultOK", Culture);
        internal static string registerLabel_serviceInstall_starting => ResourceManager.GetString("registerLabel_serviceInstall_starting", Culture);
        internal static string registerLabel_service_errorStarting => ResourceManager.GetString("registerLabel_service_errorStarting", Culture);
        internal static string registerLabel_workgroupCreated => ResourceManager.GetString("registerLabel_workgroupCreated", Culture);
        internal static string registerLabel_workgroupSet => ResourceManager.GetString("registerLabel_workgroupSet", Culture);
        internal static string registerLabel_workgroupSet_Error => ResourceManager.GetString("registerLabel_workgroupSet_Error", Culture);
        internal static string serviceText => ResourceManager.GetString("serviceText", Culture);
        internal static string servicestatus_valueNotInstalled => ResourceManager.GetString("servicestatus_valueNotInstalled", Culture);
        internal static string servicestatus_valuePaused => ResourceManager.GetString("servicestatus_valuePaused", Culture);
        internal static string servicestatus_valueRunning => ResourceManager.GetString("servicestatus_valueRunning", Culture);
        internal static string servicestatus_valueStarting => ResourceManager.GetString("servicestatus_valueStarting", Culture);
        internal static string servicestatus_valueStatusChanging => ResourceManager.GetString("servicestatus_valueStatusChanging", Culture);
        internal static string servicestatus_valueStopped => ResourceManager.GetString("servicestatus_valueStopped", Culture);
        internal static string servicestatus_valueStopping => ResourceManager.GetString("servicestatus_valueStopping", Culture);
        internal static string versionLabel => ResourceManager.GetString("versionLabel", Culture);
        internal static string wgname_textbox_loading => ResourceManager.GetString("wgname_textbox_loading", Culture);
    }
}
