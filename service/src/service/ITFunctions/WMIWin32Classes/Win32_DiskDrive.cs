/*
 * Wraps one WMI disk-drive record in a plain object of typed, mostly nullable fields, so callers
 * can read drive properties without indexing by name. The explicit conversion operator fills the
 * fields. It reads each named property from the given ManagementObject, unboxes it to the field's
 * type and keeps the source object in a private field. A property WMI leaves empty becomes null.
 * The exceptions are InstallDate, which keeps default(DateTime), and IsGPT, which the conversion
 * sets to false.
 */
using System;
using System.Linq;
using System.Management;

namespace service.ITFunctions.WMIWin32Classes
{
    public class Win32_DiskDrive
    {
        /// <summary>
        /// Holds the ManagementObject the fields were read from. The nullable value fields are
        /// copies taken at conversion, so later changes to this object do not reach them.
        /// </summary>
        private ManagementObject disk;
        public ushort? Availability;
        public uint? BytesPerSector;
        /// <summary>
        /// Stays null when WMI reports no capabilities, because the conversion assigns it only for
        /// a non-null value.
        /// </summary>
        public ushort[] Capabilities;
        public string[] CapabilityDescriptions;
        public string Caption;
        public string CompressionMethod;
        public uint? ConfigManagerErrorCode;
        public bool? ConfigManagerUserConfig;
        public string CreationClassName;
        public ulong? DefaultBlockSize;
        public string Description;
        public string DeviceID;
        public bool? ErrorCleared;
        public string ErrorDescription;
        public string ErrorMethodology;
        public string FirmwareRevision;
        public uint? Index;
        /// <summary>
        /// Not nullable, so a drive without an install date keeps default(DateTime) rather than
        /// null; test against that value to detect the missing case.
        /// </summary>
        public DateTime InstallDate;
        public string InterfaceType;
        public uint? LastErrorCode;
        public string Manufacturer;
        public ulong? MaxBlockSize;
        public ulong? MaxMediaSize;
        public bool? MediaLoaded;
        public string MediaType;
        public ulong? MinBlockSize;
        public string Model;
        public string Name;
        public bool? NeedsCleaning;
        public uint? NumberOfMediaSupported;
        public uint? Partitions;
        public string PNPDeviceID;
        /// <summary>
        /// Typed ushort?[] although WMI supplies a plain ushort[]. The conversion wraps each
        /// element, so a reported {3, 4} becomes {3, 4} as nullable values, and an absent list
        /// stays null.
        /// </summary>
        public ushort?[] PowerManagementCapabilities;
        public bool? PowerManagementSupported;
        public uint? SCSIBus;
        public ushort? SCSILogicalUnit;
        public ushort? SCSIPort;
        public ushort? SCSITargetId;
        public uint? SectorsPerTrack;
        public string SerialNumber;
        public uint? Signature;
        public ulong? Size;
        public string Status;
        public ushort? StatusInfo;
        public string SystemCreationClassName;
        public string SystemName;
        public ulong? TotalCylinders;
        public uint? TotalHeads;
        public ulong? TotalSectors;
        public ulong? TotalTracks;
        public uint? TracksPerCylinder;
        public string __RELPATH;
        /// <summary>
        /// Not a property read from WMI. The conversion fills it with false and inspects nothing to
        /// decide it.
        /// </summary>
        public Boolean IsGPT;

        // Explicit conversion from ManagementObject to Win32_DiskDrive
        public static explicit operator Win32_DiskDrive(ManagementObject v)
        {
            // Every property below is read by name through the indexer, so the argument must be a
            // disk-drive instance carrying all these names. A missing name makes the indexer throw
            // ManagementException. A value of another boxed type, say a UInt32 where UInt16 is
            // expected, throws InvalidCastException. A null argument fails with
            // NullReferenceException at the first read.
            Win32_DiskDrive disk = new Win32_DiskDrive();
            // WMI gives dates as DMTF text; guarded because null cannot be converted to a DateTime.
            if (v["InstallDate"] != null)
            {
                disk.InstallDate = ManagementDateTimeConverter.ToDateTime((string)v["InstallDate"]);
            }

            disk.disk = v;

            // Unboxing a null property value into a nullable type yields null, which is how absent
            // numbers become null fields without explicit checks.
            disk.Availability = (ushort?)v["Availability"];
            disk.BytesPerSector = (uint?)v["BytesPerSector"];
            if (v["Capabilities"] != null)
                disk.Capabilities = (ushort[])v["Capabilities"];
            disk.CapabilityDescriptions = (string[])v["CapabilityDescriptions"];
            disk.Caption = (string)v["Caption"];
            disk.CompressionMethod = (string)v["CompressionMethod"];
            disk.ConfigManagerErrorCode = (uint?)v["ConfigManagerErrorCode"];
            // Gives the same outcome as a direct (bool?) cast: null stays null, and true or false
            // pass through.
            disk.ConfigManagerUserConfig = v["ConfigManagerUserConfig"] == null ? default(bool?) : (bool?)v["ConfigManagerUserConfig"];
            disk.CreationClassName = (string)v["CreationClassName"];
            disk.DefaultBlockSize = (ulong?)v["DefaultBlockSize"];
            disk.Description = (string)v["Description"];
            disk.DeviceID = (string)v["DeviceID"];
            disk.ErrorCleared = v["ErrorCleared"] == null ? default(bool?) : (bool?)v["ErrorCleared"];
            disk.ErrorDescription = (string)v["ErrorDescription"];
            disk.ErrorMethodology = (string)v["ErrorMethodology"];
            disk.FirmwareRevision = (string)v["FirmwareRevision"];
            disk.Index = (uint?)v["Index"];
            disk.InterfaceType = (string)v["InterfaceType"];
            disk.LastErrorCode = (uint?)v["LastErrorCode"];
            disk.Manufacturer = (string)v["Manufacturer"];
            disk.MaxBlockSize = (ulong?)v["MaxBlockSize"];
            disk.MaxMediaSize = (ulong?)v["MaxMediaSize"];
            disk.MediaLoaded = v["MediaLoaded"] == null ? default(bool?) : (bool?)v["MediaLoaded"];
            disk.MediaType = (string)v["MediaType"];
            disk.MinBlockSize = (ulong?)v["MinBlockSize"];
            disk.Model = (string)v["Model"];
            disk.Name = (string)v["Name"];
            disk.NeedsCleaning = v["NeedsCleaning"] == null ? default(bool?) : (bool?)v["NeedsCleaning"];
            disk.NumberOfMediaSupported = (uint?)v["NumberOfMediaSupported"];
            disk.Partitions = (uint?)v["Partitions"];
            disk.PNPDeviceID = (string)v["PNPDeviceID"];
            if (v["PowerManagementCapabilities"] != null)
                disk.PowerManagementCapabilities = ((ushort[])v["PowerManagementCapabilities"]).Select(c => (ushort?)c).ToArray();
            disk.PowerManagementSupported = v["PowerManagementSupported"] == null ? default(bool?) : (bool?)v["PowerManagementSupported"];
            disk.SCSIBus = (uint?)v["SCSIBus"];
            disk.SCSILogicalUnit = (ushort?)v["SCSILogicalUnit"];
            disk.SCSIPort = (ushort?)v["SCSIPort"];
            disk.SCSITargetId = (ushort?)v["SCSITargetId"];
            disk.SectorsPerTrack = (uint?)v["SectorsPerTrack"];
            disk.SerialNumber = (string)v["SerialNumber"];
            disk.Signature = (uint?)v["Signature"];
            disk.Size = (ulong?)v["Size"];
            disk.Status = (string)v["Status"];
            disk.StatusInfo = (ushort?)v["StatusInfo"];
            disk.SystemCreationClassName = (string)v["SystemCreationClassName"];
            disk.SystemName = (string)v["SystemName"];
            disk.TotalCylinders = (ulong?)v["TotalCylinders"];
            disk.TotalHeads = (uint?)v["TotalHeads"];
            disk.TotalSectors = (ulong?)v["TotalSectors"];
            disk.TotalTracks = (ulong?)v["TotalTracks"];
            disk.TracksPerCylinder = (uint?)v["TracksPerCylinder"];
            disk.__RELPATH = (string)v["__RELPATH"];
            disk.IsGPT = false;

            return disk;
        }
    }
}
