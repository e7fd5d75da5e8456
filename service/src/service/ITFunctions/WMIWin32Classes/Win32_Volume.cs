/*
 * Holds a snapshot of one WMI volume object as typed fields, filled by the explicit conversion
 * from ManagementObject. The conversion reads each property by name. Numeric and boolean
 * properties become null when WMI returns null, and most string properties become an empty string.
 * The source ManagementObject is kept in a private field. IsWinVolume is always false after
 * conversion, so any code that marks a volume must set it afterwards.
 */
using System;
using System.Linq;
using System.Management;
using service.Utility;

namespace service.ITFunctions.WMIWin32Classes {
    public class Win32_Volume {
     /// <summary>
     /// Holds the object this instance was converted from; only the conversion sets it.
     /// </summary>
     ManagementObject volume;
     public UInt16? Access;
     public Boolean? Automount;
     public UInt16? Availability;
     public UInt64? BlockSize;
     public UInt64? Capacity;
     public string Caption;
     public Boolean? Compressed;
     public UInt32? ConfigManagerErrorCode;
     public Boolean? ConfigManagerUserConfig;
     public string CreationClassName;
     public string Description;
     public string DeviceID;
     public Boolean? DirtyBitSet;
     public string DriveLetter;
     public UInt32? DriveType;
     public Boolean? ErrorCleared;
     public string ErrorDescription;
     public string ErrorMethodology;
     public string FileSystem;
     public UInt64? FreeSpace;
     public Boolean? IndexingEnabled;
     public DateTime InstallDate;
     public string Label;
     public UInt32? LastErrorCode;
     public UInt32? MaximumFileNameLength;
     public string Name;
     public UInt64? NumberOfBlocks;
     public string PNPDeviceID;
     /// <summary>
     /// The elements are nullable only because the conversion maps each element of WMI's UInt16
     /// array. The array itself is null when the property is null.
     /// </summary>
     public UInt16?[] PowerManagementCapabilities;
     public Boolean? PowerManagementSupported;
     public string Purpose;
     public Boolean? QuotasEnabled;
     public Boolean? QuotasIncomplete;
     public Boolean? QuotasRebuilding;
     public string Status;
     public UInt16? StatusInfo;
     public string SystemCreationClassName;
     public string SystemName;
     public UInt32? SerialNumber;
     public Boolean? SupportsDiskQuotas;
     public Boolean? SupportsFileBasedCompression;
     /// <summary>
     /// Holds the object's relative WMI path, the form that GetPartitionsByRELPATH and
     /// GetLogicalDiskByRELPATH wrap in braces for ASSOCIATORS OF. It is empty when WMI returns
     /// null.
     /// </summary>
     public string __RELPATH;
     /// <summary>
     /// This value is not read from WMI, and the conversion always sets it to false.
     /// </summary>
     public bool IsWinVolume;

     public static explicit operator Win32_Volume(ManagementObject v) {
      Win32_Volume result = new Win32_Volume();
      // DriveLetter alone is read inside a try, so any exception while reading it, such as one
      // from the indexer, gives an empty string. A null value raises nothing and stays null,
      // unlike the other string fields, which map null to an empty string.
      try {
       result.DriveLetter = (string)v["DriveLetter"];
      } catch (Exception ) {
       result.DriveLetter = "";
      }
      // InstallDate is not nullable, so when WMI returns null it keeps DateTime.MinValue rather
      // than throwing on the conversion of the DMTF text.
      if (v["InstallDate"] != null)
        result.InstallDate = ManagementDateTimeConverter.ToDateTime((string)v["InstallDate"]);
      result.volume = v;
      // Each nullable field is unboxed directly, so the boxed WMI value must be exactly the
      // field's type. For example, a uint16 value fits a UInt16? field; any other type throws
      // InvalidCastException out of the conversion.
      result.Access = (UInt16?)(v["Access"] != null ? (v["Access"]) : default(UInt16?));
      result.Automount = (Boolean?)(v["Automount"] != null ? (v["Automount"]) : default(Boolean?));
      result.Availability = (UInt16?)(v["Availability"] != null ? (v["Availability"]) : default(UInt16?));
      result.BlockSize = (UInt64?)(v["BlockSize"] != null ? (v["BlockSize"]) : default(UInt64?));
      result.Capacity = (UInt64?)(v["Capacity"] != null ? (v["Capacity"]) : default(UInt64?));
      // String properties map null to an empty string, so callers can compare them without a null
      // check.
      result.Caption = (v["Caption"] != null ? (string)v["Caption"] : "");
      result.Compressed = (Boolean?)(v["Compressed"] != null ? (v["Compressed"]) : default(Boolean?));
      result.ConfigManagerErrorCode = (UInt32?)(v["ConfigManagerErrorCode"] != null ? (v["ConfigManagerErrorCode"]) : default(UInt32?));
      result.ConfigManagerUserConfig = (Boolean?)(v["ConfigManagerUserConfig"] != null ? (v["ConfigManagerUserConfig"]) : default(Boolean?));
      result.CreationClassName = (v["CreationClassName"] != null ? (string)v["CreationClassName"] : "");
      result.Description = (v["Description"] != null ? (string)v["Description"] : "");
      result.DriveType = (UInt32?)(v["DriveType"] != null ? (v["DriveType"]) : default(UInt32?));
      result.DeviceID = (v["DeviceID"] != null ? (string)v["DeviceID"] : "");
      result.ErrorCleared = (Boolean?)(v["ErrorCleared"] != null ? (v["ErrorCleared"]) : default(Boolean?));
      result.ErrorDescription = (v["ErrorDescription"] != null ? (string)v["ErrorDescription"] : "");
      result.ErrorMethodology = (v["ErrorMethodology"] != null ? (string)v["ErrorMethodology"] : "");
      result.FileSystem = (v["FileSystem"] != null ? (string)v["FileSystem"] : "");
      result.FreeSpace = (UInt64?)(v["FreeSpace"] != null ? (v["FreeSpace"]) : default(UInt64?));
      result.IndexingEnabled = (Boolean?)(v["IndexingEnabled"] != null ? (v["IndexingEnabled"]) : default(Boolean?));
      result.Label = (v["Label"] != null ? (string)v["Label"] : "");
      result.LastErrorCode = (UInt32?)(v["LastErrorCode"] != null ? (v["LastErrorCode"]) : default(UInt32?));
      result.MaximumFileNameLength = (UInt32?)(v["MaximumFileNameLength"] != null ? (v["MaximumFileNameLength"]) : default(UInt32?));
      result.Name = (v["Name"] != null ? (string)v["Name"] : "");
      result.NumberOfBlocks = (UInt64?)(v["NumberOfBlocks"] != null ? (v["NumberOfBlocks"]) : default(UInt64?));
      result.PNPDeviceID = (v["PNPDeviceID"] != null ? (string)v["PNPDeviceID"] : "");
      // The array is copied element by element into UInt16? values, so WMI values {1, 4} become a
      // nullable array {1, 4}.
      result.PowerManagementCapabilities = (v["PowerManagementCapabilities"] != null ? ((UInt16[])v["PowerManagementCapabilities"]).Select(c => (UInt16?)c).ToArray() : null);
      result.PowerManagementSupported = (Boolean?)(v["PowerManagementSupported"] != null ? (v["PowerManagementSupported"]) : default(Boolean?));
      result.Purpose = (v["Purpose"] != null ? (string)v["Purpose"] : "");
      result.QuotasEnabled = (Boolean?)(v["QuotasEnabled"] != null ? (v["QuotasEnabled"]) : default(Boolean?));
      result.QuotasIncomplete = (Boolean?)(v["QuotasIncomplete"] != null ? (v["QuotasIncomplete"]) : default(Boolean?));
      result.QuotasRebuilding = (Boolean?)(v["QuotasRebuilding"] != null ? (v["QuotasRebuilding"]) : default(Boolean?));
      result.SerialNumber = (UInt32?)(v["SerialNumber"] != null ? (v["SerialNumber"]) : default(UInt32?));
      result.Status = (v["Status"] != null ? (string)v["Status"] : "");
      result.StatusInfo = (UInt16?)(v["StatusInfo"] != null ? (v["StatusInfo"]) : default(UInt16?));
      result.SupportsDiskQuotas = (Boolean?)(v["SupportsDiskQuotas"] != null ? (v["SupportsDiskQuotas"]) : default(Boolean?));
      result.SupportsFileBasedCompression = (Boolean?)(v["SupportsFileBasedCompression"] != null ? (v["SupportsFileBasedCompression"]) : default(Boolean?));
      result.SystemCreationClassName = (v["SystemCreationClassName"] != null ? (string)v["SystemCreationClassName"] : "");
      result.SystemName = (v["SystemName"] != null ? (string)v["SystemName"] : "");
      // __RELPATH is a WMI system property, read the same way as the other properties.
      result.__RELPATH = (v["__RELPATH"] != null ? (string)v["__RELPATH"] : "");
      result.IsWinVolume = false;
      return result;
     }
     
    }
}
