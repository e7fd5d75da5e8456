/*
 * Copies one WMI disk-partition record into a plain object with typed nullable fields, through an
 * explicit conversion from ManagementObject. The conversion unboxes each named property into its
 * field, turns missing values into null and keeps the source object privately. Several members are
 * not touched by the conversion and stay null afterwards: the two public links logicalDisk and
 * volume, and the fields AdditionalAvailability, OtherIdentifyingInfo, PowerOnHours and
 * TotalPowerOnHours.
 */
using System;
using System.Linq;
using System.Management;

namespace service.ITFunctions.WMIWin32Classes
{
    public class Win32_DiskPartition
    {
        /// <summary>
        /// Source object of the conversion; private, and written only by the conversion operator.
        /// </summary>
        private ManagementObject partition;
        /// <summary>
        /// Null after conversion. Being public, it can be assigned by any holder of the partition
        /// object.
        /// </summary>
        public ManagementObject logicalDisk;
        public Win32_Volume volume;

        public ushort? AdditionalAvailability;
        public ushort? Availability;
        public ushort?[] PowerManagementCapabilities;
        public ulong? MaxQuiesceTime;
        public ulong? OtherIdentifyingInfo;
        public ushort? StatusInfo;
        public ulong? PowerOnHours;
        public ulong? TotalPowerOnHours;
        public ushort? Access;
        public ulong? BlockSize;
        public bool? Bootable;
        public bool? BootPartition;
        public string Caption;
        public uint? ConfigManagerErrorCode;
        /// <summary>
        /// Private, unlike the same-named field in the drive and logical-disk wrappers, so the
        /// value read from WMI is not visible outside this class.
        /// </summary>
        private bool? ConfigManagerUserConfig;
        public string CreationClassName;
        public string Description;
        public string DeviceID;
        public uint? DiskIndex;
        public bool? ErrorCleared;
        public string ErrorDescription;
        public string ErrorMethodology;
        public uint? HiddenSectors;
        public uint? Index;
        /// <summary>
        /// Keeps default(DateTime) when WMI gives no install date, because the field cannot hold
        /// null.
        /// </summary>
        public DateTime InstallDate;
        /// <summary>
        /// The one-element array lasts only for instances made with new. The conversion replaces it
        /// with the array from WMI, which may be null.
        /// </summary>
        public string[] IdentifyingDescriptions = new string[1];
        public uint? LastErrorCode;
        public string Name;
        public ulong? NumberOfBlocks;
        public string PNPDeviceID;
        public bool? PowerManagementSupported;
        public bool? PrimaryPartition;
        public string Purpose;
        public bool? RewritePartition;
        public ulong? Size;
        public ulong? StartingOffset;
        public string Status;
        public string SystemCreationClassName;
        public string SystemName;
        public string Type;
        public string __RELPATH;

        // Explicit conversion from ManagementObject to Win32_DiskPartition
        public static explicit operator Win32_DiskPartition(ManagementObject v)
        {
            // Reads by property name, so the argument must be a partition instance that defines
            // all these names. Otherwise the indexer throws ManagementException, and an unexpected
            // boxed type throws InvalidCastException.
            Win32_DiskPartition partition = new Win32_DiskPartition();
            // WMI gives dates as DMTF text; guarded because null cannot be converted to a DateTime.
            if (v["InstallDate"] != null)
            {
                partition.InstallDate = ManagementDateTimeConverter.ToDateTime((string)v["InstallDate"]);
            }

            partition.partition = v;

            partition.Availability = (ushort?)v["Availability"];
            partition.Access = (ushort?)v["Access"];
            partition.BlockSize = (ulong?)v["BlockSize"];
            partition.Bootable = v["Bootable"] == null ? default(bool?) : (bool?)v["Bootable"];
            partition.BootPartition = v["BootPartition"] == null ? default(bool?) : (bool?)v["BootPartition"];
            partition.Caption = (string)v["Caption"];
            partition.ConfigManagerErrorCode = (uint?)v["ConfigManagerErrorCode"];
            partition.ConfigManagerUserConfig = v["ConfigManagerUserConfig"] == null ? default(bool?) : (bool?)v["ConfigManagerUserConfig"];
            partition.CreationClassName = (string)v["CreationClassName"];
            partition.Description = (string)v["Description"];
            partition.DeviceID = (string)v["DeviceID"];
            partition.DiskIndex = (uint?)v["DiskIndex"];
            partition.ErrorCleared = v["ErrorCleared"] == null ? default(bool?) : (bool?)v["ErrorCleared"];
            partition.HiddenSectors = (uint?)v["HiddenSectors"];
            partition.ErrorDescription = (string)v["ErrorDescription"];
            partition.ErrorMethodology = (string)v["ErrorMethodology"];
            partition.Index = (uint?)v["Index"];
            partition.IdentifyingDescriptions = (string[])v["IdentifyingDescriptions"];
            partition.LastErrorCode = (uint?)v["LastErrorCode"];
            partition.MaxQuiesceTime = (ulong?)v["MaxQuiesceTime"];
            partition.Name = (string)v["Name"];
            partition.NumberOfBlocks = (UInt64?)v["NumberOfBlocks"];
            partition.PNPDeviceID = (string)v["PNPDeviceID"];
            // The null-conditional returns null for an absent list instead of throwing. A present
            // list such as {1, 2} is copied element by element into a new ushort?[].
            partition.PowerManagementCapabilities = ((ushort[])v["PowerManagementCapabilities"])?.Select(c => (ushort?)c).ToArray();
            partition.PowerManagementSupported = v["PowerManagementSupported"] == null ? default(bool?) : (bool?)v["PowerManagementSupported"];
            partition.PrimaryPartition = v["PrimaryPartition"] == null ? default(bool?) : (bool?)v["PrimaryPartition"];
            partition.Purpose = (string)v["Purpose"];
            partition.RewritePartition = v["RewritePartition"] == null ? default(bool?) : (bool?)v["RewritePartition"];
            partition.Size = (ulong?)v["Size"];
            partition.StartingOffset = (ulong?)v["StartingOffset"];
            partition.Status = (string)v["Status"];
            partition.StatusInfo = (ushort?)v["StatusInfo"];
            partition.SystemCreationClassName = (string)v["SystemCreationClassName"];
            partition.SystemName = (string)v["SystemName"];
            partition.Type = (string)v["Type"];
            partition.__RELPATH = (string)v["__RELPATH"];
            return partition;
        }
    }

}
