/*
 * Copies the listed encryptable-volume properties of one WMI object into typed fields through an
 * explicit conversion, keeping the source object in a private field.
 */
using System.Management;

namespace service.ITFunctions.WMIWin32Classes
{
    // not full implementation see Win32_EncryptableVolume: https://msdn.microsoft.com/en-us/library/hh830589(v=vs.85).aspx
    public class Win32_EncryptableVolume
    {
        private ManagementObject volume;
        public string DeviceID;
        public string DriveLetter;
        public uint? ProtectionStatus;
        public uint? EncryptionMethod;
        public bool? IsVolumeInitializedForProtection;
        public string PersistentVolumeID;
        public uint? VolumeType;

        // Explicit conversion from ManagementObject to Win32_EncryptableVolume
        public static explicit operator Win32_EncryptableVolume(ManagementObject v)
        {
            // Each read unboxes directly into a nullable or string field, so an absent value
            // becomes null and a value of another boxed type throws InvalidCastException.
            Win32_EncryptableVolume volume = new Win32_EncryptableVolume();
            volume.volume = v;
            volume.DeviceID = (string)v["DeviceID"];
            volume.DriveLetter = (string)v["DriveLetter"];
            volume.ProtectionStatus = (uint?)v["ProtectionStatus"];
            volume.EncryptionMethod = (uint?)v["EncryptionMethod"];
            // The plain (bool?) cast already turns a null value into null, matching the
            // null-checked form the other wrappers use.
            volume.IsVolumeInitializedForProtection = (bool?)v["IsVolumeInitializedForProtection"];
            volume.PersistentVolumeID = (string)v["PersistentVolumeID"];
            volume.VolumeType = (uint?)v["VolumeType"];
            return volume;
        }
    }

}
