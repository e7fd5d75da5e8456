using System;
using System.Linq;
using System.Management;
using service.Utility;

namespace service.ITFunctions
{
    /// <summary>
    /// The PC's inventory for the system-info report, read from WMI when created.
    /// </summary>
    public class SystemInformation
    {
        public string ComputerName;
        public string OSName;
        public string OSVersion;
        public string OSArchitecture;
        public string Manufacturer;
        public string Model;

        public SystemInformation()
        {
            ComputerName = Environment.MachineName;
            ManagementBaseObject os = WMIUtilities.GetObjectCollection("Win32_OperatingSystem", varglobal.cimScope).FirstOrDefault();
            ManagementBaseObject cs = WMIUtilities.GetObjectCollection("Win32_ComputerSystem", varglobal.cimScope).FirstOrDefault();
            if (os != null)
            {
                OSName = (string)os["Caption"];
                OSVersion = (string)os["Version"];
                OSArchitecture = (string)os["OSArchitecture"];
            }
            if (cs != null)
            {
                Manufacturer = (string)cs["Manufacturer"];
                Model = (string)cs["Model"];
            }
        }
    }

    /// <summary>
    /// The antivirus products Windows Security Center knows, read from WMI when created; several
    /// products are joined with '|'.
    /// </summary>
    public class SecurityStatus
    {
        public string AntivirusName;
        public string AntivirusState;

        public SecurityStatus()
        {
            var products = WMIUtilities.GetObjectCollection("AntiVirusProduct", new ManagementScope(@"\\.\root\SecurityCenter2"));
            AntivirusName = string.Join("|", products.Select(p => (string)p["displayName"]));
            AntivirusState = string.Join("|", products.Select(p => Convert.ToString(p["productState"])));
        }
    }
}
