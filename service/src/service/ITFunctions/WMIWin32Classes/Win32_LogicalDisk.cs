/*
 * Turns one WMI logical-disk record into a plain object of typed, nullable fields through an
 * explicit conversion from ManagementObject. The conversion views the argument as a
 * ManagementBaseObject and reads each property either through Properties[name].Value or through
 * the indexer. Both yield the same value, which is then unboxed into the matching field. Missing
 * values become null, except InstallDate, which keeps default(DateTime).
 */
using System;
using System.Linq;
using System.Management;

namespace service.ITFunctions.WMIWin32Classes
{
    public class Win32_LogicalDisk
    {
        private ManagementObject logicaldisk;
        public ushort? Access;
        public ushort? Availability;
        public ulong? BlockSize;
        public string Caption;
        public bool? Compressed;
        public uint? ConfigManagerErrorCode;
        public bool? ConfigManagerUserConfig;
        public string CreationClassName;
        public string Description;
        public string DeviceID;
        public uint? DriveType;
        public bool? ErrorCleared;
        public string ErrorDescription;
        public string ErrorMethodology;
        public string FileSystem;
        /// <summary>
        /// FreeSpace and Size are copied as reported, with no unit change, so a ratio needs no
        /// scaling: FreeSpace 40 against Size 100 means 40% free.
        /// </summary>
        public ulong? FreeSpace;
        public DateTime InstallDate;
        public uint? LastErrorCode;
        public uint? MaximumComponentLength;
        public uint? MediaType;
        public string Name;
        public ulong? NumberOfBlocks;
        public string PNPDeviceID;
        /// <summary>
        /// Built as a new ushort?[] from the ushort[] WMI returns; stays null when no list is
        /// reported.
        /// </summary>
        public ushort?[] PowerManagementCapabilities;
        public bool? PowerManagementSupported;
        public string ProviderName;
        public string Purpose;
        public bool? QuotasDisabled;
        public bool? QuotasIncomplete;
        public bool? QuotasRebuilding;
        public ulong? Size;
        public string Status;
        public ushort? StatusInfo;
        public bool? SupportsDiskQuotas;
        public bool? SupportsFileBasedCompression;
        public string SystemCreationClassName;
        public string SystemName;
        public bool? VolumeDirty;
        public string VolumeName;
        public string VolumeSerialNumber;
        public string __RELPATH;

        // Explicit conversion from ManagementObject to Win32_LogicalDisk
        public static explicit operator Win32_LogicalDisk(ManagementObject b)
        {
            Win32_LogicalDisk temp = new Win32_LogicalDisk();
            // Implicit upcast to the base type with no copy, so every read below comes from the
            // passed object.
            ManagementBaseObject disk = b;
            // WMI gives dates as DMTF text; guarded because null cannot be converted to a DateTime.
            if (disk["InstallDate"] != null)
            {
                temp.InstallDate = ManagementDateTimeConverter.ToDateTime((string)disk["InstallDate"]);
            }
            // Properties[name] looks up the property entry itself. Asking for a name the object
            // lacks throws ManagementException, so the argument must be a logical-disk instance.
            PropertyData property = disk.Properties["Caption"];
            temp.Caption = (String)property.Value;

            property = disk.Properties["Compressed"];
            // Same result as the indexer form used further down: a null value gives null, and a
            // boxed Boolean passes through.
            temp.Compressed = property.Value == null ? default(bool?) : (bool?)property.Value;

            property = disk.Properties["ConfigManagerErrorCode"];
            temp.ConfigManagerErrorCode = (uint?)property.Value;

            property = disk.Properties["ConfigManagerUserConfig"];
            temp.ConfigManagerUserConfig = property.Value == null ? default(bool?) : (bool?)property.Value;

            // From here on the shorter indexer form is used. A boxed type other than the field's,
            // such as UInt32 for Availability, throws InvalidCastException.
            temp.Availability = (ushort?)disk["Availability"];
            temp.Access = (ushort?)disk["Access"];
            temp.BlockSize = (ulong?)disk["BlockSize"];

            temp.DeviceID = (String)disk["DeviceID"];
            temp.DriveType = (uint?)disk["DriveType"];
            temp.ErrorCleared = (disk["ErrorCleared"] == null ? default(bool?) : (Boolean?)disk["ErrorCleared"]);
            temp.ErrorDescription = (String)disk["ErrorDescription"];
            temp.ErrorMethodology = (String)disk["ErrorMethodology"];
            temp.FileSystem = (String)disk["FileSystem"];
            temp.FreeSpace = (ulong?)disk["FreeSpace"];
            temp.LastErrorCode = (uint?)disk["LastErrorCode"];
            temp.MaximumComponentLength = (uint?)disk["MaximumComponentLength"];
            temp.MediaType = (uint?)disk["MediaType"];
            temp.Name = (String)disk["Name"];
            temp.NumberOfBlocks = (ulong?)disk["NumberOfBlocks"];
            temp.PNPDeviceID = (String)disk["PNPDeviceID"];
            // The null-conditional skips the copy for an absent list. Otherwise each element is
            // wrapped, so {4} becomes a one-element ushort?[] holding 4.
            temp.PowerManagementCapabilities = ((UInt16[])disk["PowerManagementCapabilities"])?.Select(c => (UInt16?)c).ToArray();
            temp.PowerManagementSupported = (disk["PowerManagementSupported"] == null ? default(bool?) : (bool?)disk["PowerManagementSupported"]);
            temp.ProviderName = (String)disk["ProviderName"];
            temp.Purpose = (String)disk["Purpose"];
            temp.QuotasDisabled = (disk["QuotasDisabled"] == null ? default(bool?) : (bool?)disk["QuotasDisabled"]);
            temp.QuotasIncomplete = (disk["QuotasIncomplete"] == null ? default(bool?) : (bool?)disk["QuotasIncomplete"]);
            temp.QuotasRebuilding = (disk["QuotasRebuilding"] == null ? default(bool?) : (bool?)disk["QuotasRebuilding"]);
            temp.Size = (ulong?)disk["Size"];
            temp.Status = (String)disk["Status"];
            temp.StatusInfo = (ushort?)disk["StatusInfo"];
            temp.SupportsDiskQuotas = (disk["SupportsDiskQuotas"] == null ? default(bool?) : (Boolean?)disk["SupportsDiskQuotas"]);
            temp.SupportsFileBasedCompression = disk["SupportsFileBasedCompression"] == null ? default(bool?) : (Boolean?)disk["SupportsFileBasedCompression"];
            temp.SystemCreationClassName = (String)disk["SystemCreationClassName"];
            temp.SystemName = (String)disk["SystemName"];
            temp.VolumeDirty = disk["VolumeDirty"] == null ? default(bool?) : (Boolean?)disk["VolumeDirty"];
            temp.VolumeName = (String)disk["VolumeName"];
            temp.VolumeSerialNumber = (String)disk["VolumeSerialNumber"];
            // __RELPATH is a WMI system property holding the relative object path of this
            // instance.
            temp.__RELPATH = (string)disk["__RELPATH"];

            return temp;
        }
    }
}
