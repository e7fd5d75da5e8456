/*
 * Runs WQL queries against a caller-supplied ManagementScope and turns the results into typed
 * wrapper classes through their explicit conversions from ManagementObject. Each method builds its
 * query text and runs it with a ManagementObjectSearcher, and disposes the searcher and the result
 * collection before returning. When nothing matches, the same "could not be found" text goes to
 * Utilities.log and into varglobal.result, so a caller can read that message after an empty
 * result. The two ASSOCIATORS OF queries take an object's __RELPATH, which lets a caller step from
 * a disk drive to its partitions and from a partition to its logical disk.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Globalization;
using service.Utility;
namespace service.ITFunctions.WMIWin32Classes {

    public class WMIWin32Functions {

     /// <summary>
     /// Gets a ManagementObject instance that has a matching unique id.
     /// </summary>
     public static ManagementObject GetObjectById(string uniqueId, string className, ManagementScope scope) {
      ManagementObject result = null;

      // Escapes the id for a double-quoted WQL literal. Backslashes are doubled before quotes are
      // escaped, so the backslashes added for quotes are not doubled again: a\b"c becomes a\\b\"c.
      string name = uniqueId.Replace(@"\", @"\\").Replace("\"", "\\\"");

      // className goes into the query unescaped, so it must be a plain WMI class name.
      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "SELECT * FROM {0} WHERE UniqueId=\"{1}\"",
      className,
          name);

      SelectQuery selectQuery = new SelectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, selectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        // When nothing matches, the method logs, stores the message in varglobal.result and
        // returns null instead of throwing.
        if (managementObjects.Count == 0) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found with name \"{1}\"", className, uniqueId));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found with name \"{1}\"", className, uniqueId);
        } else {
         // With several matches, only the object chosen by
         // WMIUtilities.GetFirstObjectFromCollection is returned.
         result = WMIUtilities.GetFirstObjectFromCollection(managementObjects);
        }
        return result;
       }
      }
     }

     /// <summary>
     /// Returns every className instance converted to Win32_DiskDrive. An empty list, never null,
     /// means none were found.
     /// </summary>
     public static List<Win32_DiskDrive> GetDiskCollection(string className, ManagementScope scope) {
      List<Win32_DiskDrive> win32Disks = new List<Win32_DiskDrive>();
      
      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "SELECT * FROM {0}",
              className);

      SelectQuery selectQuery = new SelectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, selectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        if (managementObjects.Count == 0 || managementObjects == null) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", className));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", className);
         return win32Disks;
        }
       
        foreach (ManagementObject obj in managementObjects) {
         // An exception from the Win32_DiskDrive conversion is not caught here, so it leaves the
         // method and the disks already converted are dropped.
         var w32Disk = (Win32_DiskDrive)obj;
         win32Disks.Add(w32Disk);
        }

        return win32Disks;
       }
      }
     }

     /// <summary>
     /// Works like GetDiskCollection for Win32_EncryptableVolume, except that every exception is
     /// caught.
     /// </summary>
     public static List<Win32_EncryptableVolume> GetEncryptableVolumeCollection(string className, ManagementScope scope) {
      List<Win32_EncryptableVolume> win32EncryptableVolumes = new List<Win32_EncryptableVolume>();
      try {
       string query = string.Format(
               System.Globalization.CultureInfo.InvariantCulture,
               "SELECT * FROM {0}",
               className);

       SelectQuery selectQuery = new SelectQuery(query);

       using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, selectQuery)) {
        using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

         if (managementObjects.Count == 0 || managementObjects == null) {
          Utilities.log(string.Format(CultureInfo.CurrentCulture,
         "No {0} could be found", className));
          varglobal.result = string.Format(CultureInfo.CurrentCulture,
         "No {0} could be found", className);
          return win32EncryptableVolumes;
         }

         foreach (ManagementObject obj in managementObjects) {
          var w32EncryptableVolume = (Win32_EncryptableVolume)obj;
          win32EncryptableVolumes.Add(w32EncryptableVolume);
         }

         return win32EncryptableVolumes;
        }
       }
      } catch (Exception e) {
       // The failure is logged with its message, HResult and stack trace. The list is returned as
       // filled so far: it is empty if the query failed, or it holds the volumes converted before
       // the one that failed.
       Utilities.log("Error in getting EncryptableVolume collection.");
       Utilities.log("ErrorMessagge: " + e.Message);
       Utilities.log("ErrorCode: " + e.HResult);
       Utilities.log("ErrorStackTrace: " + e.StackTrace);
       return win32EncryptableVolumes;
      }
     }

     /// <summary>
     /// Follows the same pattern as GetDiskCollection, using Win32_Volume's explicit conversion,
     /// and does not catch exceptions.
     /// </summary>
     public static List<Win32_Volume> GetVolumeCollection(string className, ManagementScope scope) {
      List<Win32_Volume> win32Volumes = new List<Win32_Volume>();

      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "SELECT * FROM {0}",
              className);

      SelectQuery selectQuery = new SelectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, selectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        if (managementObjects.Count == 0 || managementObjects == null) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", className));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", className);
         return win32Volumes;
        }

        foreach (ManagementObject obj in managementObjects) {
         var w32Volume = (Win32_Volume)obj;
         win32Volumes.Add(w32Volume);
        }

        return win32Volumes;
       }
      }
     }

     public static List < Win32_DiskPartition > GetPartitionsByRELPATH(string __RELPATH, ManagementScope scope) {
      List<Win32_DiskPartition> Win32_DiskPartitions = new List<Win32_DiskPartition>();

      // ASSOCIATORS OF needs the object path in braces. The AssocClass filter keeps only objects
      // linked through Win32_DiskDriveToDiskPartition, so a disk drive's __RELPATH yields that
      // drive's partitions, and each one is cast to Win32_DiskPartition.
      string en_path = "{" + __RELPATH + "}";
      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "ASSOCIATORS OF {0} WHERE AssocClass=Win32_DiskDriveToDiskPartition", en_path);

      var objectQuery = new ObjectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, objectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        if (managementObjects.Count == 0 || managementObjects == null) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", "Win32_DiskPartition"));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", "Win32_DiskPartition");
         return Win32_DiskPartitions;
        }

        foreach (ManagementObject obj in managementObjects) {
         var w32Partition = (Win32_DiskPartition)obj;

         Win32_DiskPartitions.Add(w32Partition);
        }

        return Win32_DiskPartitions;
       }
      }
     }

     /// <summary>
     /// Follows Win32_LogicalDiskToPartition from the object at __RELPATH and returns one
     /// associated object, or null when there is none.
     /// </summary>
     public static ManagementObject GetLogicalDiskByRELPATH(string __RELPATH, ManagementScope scope) {
   
      string en_path = "{" + __RELPATH + "}";
      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "ASSOCIATORS OF {0} WHERE AssocClass=Win32_LogicalDiskToPartition", en_path);

      var objectQuery = new ObjectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, objectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        if (managementObjects.Count == 0 || managementObjects == null) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", "Win32_DiskPartition"));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No {0} could be found", "Win32_DiskPartition");
         return null;
        }

        // Only one associated object is returned, as chosen by
        // WMIUtilities.GetFirstObjectFromCollection; any others are dropped.
        return WMIUtilities.GetFirstObjectFromCollection(managementObjects);
       }
      }
     }

     /// <summary>
     /// Finds volumes whose _propertyName column equals the value _property. The value is the first
     /// argument and the column the second, so ("C:", "DriveLetter") runs SELECT * FROM
     /// Win32_Volume WHERE DriveLetter='C:'.
     /// </summary>
     public static List<Win32_Volume> GetVolumeByProperty(string _property, string _propertyName, ManagementScope scope) {
      List<Win32_Volume> win32Volumes = new List<Win32_Volume>();

      // Escapes for a single-quoted WQL literal, doubling backslashes first so the ones added
      // before quotes stay single: C:\ becomes C:\\. _propertyName is not escaped and must be a
      // valid Win32_Volume property name.
      _property = _property.Replace(@"\", @"\\").Replace("'", @"\'");
   
      string query = string.Format(
              System.Globalization.CultureInfo.InvariantCulture,
              "SELECT * FROM Win32_Volume WHERE {1}='{0}'", _property, _propertyName);

      var objectQuery = new ObjectQuery(query);

      using (ManagementObjectSearcher mosCollectionSearcher = new ManagementObjectSearcher(scope, objectQuery)) {
       using (ManagementObjectCollection managementObjects = mosCollectionSearcher.Get()) {

        if (managementObjects.Count == 0 || managementObjects == null) {
         Utilities.log(string.Format(CultureInfo.CurrentCulture,
        "No Volumes could be found for that partition"));
         varglobal.result = string.Format(CultureInfo.CurrentCulture,
        "No Volumes could be found for that partition");
         return win32Volumes;
        }

        foreach (ManagementObject obj in managementObjects) {
         var w32Volume = (Win32_Volume)obj;

         win32Volumes.Add(w32Volume);
        }

        return win32Volumes;
       }
      }
     }

    }


}
