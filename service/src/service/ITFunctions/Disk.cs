/*
 * Builds a report of the physical disks, their partitions and the volumes on them, combining WMI
 * query results with native drive-layout and volume-extent calls. GetDisksLayout is the entry
 * point. It filters the WMI lists and reads each disk's layout through a handle. It then attaches
 * each volume, with its encryption record, to the partition whose starting offset matches one of
 * the volume's extents on that disk, and turns disks and partitions into XML through
 * XmlPartitionInfo and XmlDiskInfo. Along the way it writes disk counts and a low-free-space flag
 * to the shared ini object and builds the alert text in varglobal.DiskAlert. WriteDiskInfo and the
 * two WritePartitionInfo overloads write the same kind of data as pipe-separated ini values under
 * one DISK_ section per disk index, and read partition.volume, so they only show volume data after
 * GetDisksLayout has attached it.
 */
using service.ITFunctions.WMIWin32Classes;
using service.NativeClasses;
using service.NativeClasses.WrapperStatus;
using service.Utility;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace service.ITFunctions
{
    public class Disk
    {
        /// <summary>
        /// Returns a "Disks" element with one "Disk" child per WMI disk, in ascending disk Index
        /// order; ExcludeUSB drops disks whose InterfaceType is USB (case-insensitively) and
        /// removable volumes. Any exception inside the main try is logged and ends the scan, and
        /// the disks collected before it are still returned, so the result is never null but may be
        /// empty or partial.
        /// </summary>
        internal static XElement GetDisksLayout(bool ExcludeUSB)
        {
            // Filled one element per disk as the loop goes, so it survives an exception thrown
            // partway through and still ends up in the returned element.
            List<XElement> xmlDiskList = new List<XElement>();
            try
            {
                Utilities.log("Getting disk layout...");
                // get list of all volumes
                List<Win32_Volume> volumesList = WMIWin32Functions.GetVolumeCollection("Win32_Volume", varglobal.cimScope);
                // get list of all disks
                List<Win32_DiskDrive> disksList = WMIWin32Functions.GetDiskCollection("Win32_DiskDrive", varglobal.cimScope);
                // get list of all volumes in Encryption
                List<Win32_EncryptableVolume> eVolumesList = WMIWin32Functions.GetEncryptableVolumeCollection("Win32_EncryptableVolume", varglobal.cimSecurityVolEncrScope);

                // remove cd-rom drives from volumesList and get windows disk drive letter
                string systemRoot = Environment.GetEnvironmentVariable("SystemRoot");
                // For a SystemRoot such as C:\Windows, GetPathRoot gives "C:\" and the trim leaves
                // "C:", the same form as Win32_Volume.DriveLetter, so the equality test below can
                // mark the OS volume.
                string diskDriveLetter = Path.GetPathRoot(systemRoot).TrimEnd('\\');
                // Win32_Volume DriveType 5 is a CD-ROM drive; such volumes are dropped before any
                // extent lookup is done on them.
                volumesList = volumesList.Where(v => v.DriveType != 5).ToList();
                // removed usb if requested
                if (ExcludeUSB)
                {
                    // remove usb disks and usb volumes, too
                    disksList = disksList.Where(d => d.InterfaceType.ToUpper() != "USB").ToList();
                    // DriveType 2 is a removable disk in Win32_Volume, so USB sticks are removed
                    // along with the USB disks filtered on the line above.
                    volumesList = volumesList.Where(v => v.DriveType != 2).ToList();
                }

                // write nr of disks found
                varglobal.ini.IniWriteValue("DISKS", "Count", disksList.Count.ToString());
                // write if report is created including USB disks/vols or not
                varglobal.ini.IniWriteValue("DISKS", "ExcludeUSB", ExcludeUSB.ToString());

                // parse disks list
                foreach (var disk in disksList.OrderBy(d => d.Index))
                {
                    // get disk index (PhysicalDeviceX)
                    uint? diskIndex = disk.Index;

                    // Open disk handle
                    SafeFileHandle lHandle = Win32Wrapper.OpenSharedHandle(disk.DeviceID);
                    // get disk layout
                    NativeMethods.DiskLayout diskLayout = Win32Wrapper.GetDriveLayout(lHandle);
                    // close handle
                    lHandle.Close();

                    // no layout available
                    if (diskLayout == null)
                    {
                        // A disk whose layout could not be read still gets an element, with an
                        // empty Guid and no partition children, so every disk in the filtered list
                        // appears in the result.
                        xmlDiskList.Add(XmlDiskInfo(disk, diskIndex, "", null));
                        continue;
                    }
                    // The layout object is cast below to DiskLayoutGPT or DiskLayoutMBR depending
                    // on this flag, so the flag and the runtime type must agree.
                    bool isGPT = diskLayout.DiskPartitionStyle == NativeMethods.PARTITION_STYLE.PARTITION_STYLE_GPT;

                    // get list of all partitions on disk
                    List<Win32_DiskPartition> partitionsList = WMIWin32Functions.GetPartitionsByRELPATH(disk.__RELPATH, varglobal.cimScope);

                    // if it's gpt, get diskguid in file header
                    string diskGuid = "";
                    // For GPT the identifier is the disk GUID from the layout; for MBR it is the
                    // 32-bit disk signature, so the Guid attribute can hold either a GUID string
                    // or a decimal number.
                    if (isGPT)
                    {
                        // set IsGPT property to disk
                        disk.IsGPT = true;
                        // get gpt disk guid
                        diskGuid = ((NativeMethods.DiskLayoutGPT)diskLayout).DiskId.ToString();
                    }
                    else
                    {
                        // get disk signature in MBR
                        diskGuid = ((NativeMethods.DiskLayoutMBR)diskLayout).Signature.ToString();
                    }

                    // reset flag window disk OL
                    varglobal.diskFlag = false;
                    // The flag and alert are reset at the start of every disk, while the volume
                    // loop covers every volume, so the values left after the disk loop are the
                    // ones built during the last disk that had a readable layout.
                    varglobal.ini.IniWriteValue("SYS_HEALTH", "DSK_OL", varglobal.diskFlag.ToString());
                    varglobal.DiskAlert = "";

                    // for each volume, write volume info
                    foreach (var vol in volumesList)
                    {
                        // set property IsWinVolume (fixed volume that contains OS)
                        if (vol.DriveLetter == diskDriveLetter)
                            vol.IsWinVolume = true;

                        // generate container alert
                        if (vol.FreeSpace != null && vol.Capacity != null)
                            if ((double)vol.FreeSpace / (double)vol.Capacity < 0.05)
                            {
                                // A volume is flagged when its free space is under 5 % of its
                                // capacity, e.g. 4 GB free of 100 GB gives 0.04 < 0.05; the ini
                                // value is rewritten right away so it is set even if a later step
                                // throws.
                                varglobal.diskFlag = true;
                                // Each low volume that has a letter adds "letter;used;capacity|",
                                // e.g. "C:;96000000000;100000000000|", and the final trailing pipe
                                // is cut after the volume loop.
                                varglobal.ini.IniWriteValue("SYS_HEALTH", "DSK_OL", varglobal.diskFlag.ToString());
                                // HDD warning on web
                                if (!String.IsNullOrEmpty(vol.DriveLetter))
                                    varglobal.DiskAlert += vol.DriveLetter + ";" + (vol.Capacity - vol.FreeSpace) + ";" + vol.Capacity + "|";
                            }

                        // get extents of volume (volume could include more than one extent)
                        string cleanDeviceID = vol.DeviceID.TrimEnd('\\');
                        // The trailing backslash is removed first, because with it the path names
                        // the volume's root directory rather than the volume device that the
                        // extent query needs.
                        SafeFileHandle lHandle2 = Win32Wrapper.OpenSharedHandle(cleanDeviceID);
                        // Starts as an empty array so the variable is always assigned; if the
                        // extent query fails, the volume is skipped by the catch below instead.
                        NativeMethods.DiskExtent[] diskExtents = new NativeMethods.DiskExtent[0];
                        try
                        {
                            diskExtents = Win32Wrapper.GetDiskExtents(lHandle2);
                        }
                        catch (Exception ex)
                        {
                            // A failure for one volume is logged and only that volume is skipped;
                            // the handle is closed before continue because the close after the try
                            // is not reached on that path.
                            Utilities.log("Error in getting disk extents for volume: " + vol.DeviceID);
                            Utilities.log("ErrorMessagge: " + ex.Message);
                            Utilities.log("ErrorCode: " + ex.HResult.ToString());
                            Utilities.log("ErrorStackTrace: " + ex.StackTrace);
                            lHandle2.Close();
                            continue;
                        }
                        // Closed right after the query on the success path; the extents array no
                        // longer needs the handle.
                        lHandle2.Close();

                        // move extent if for current disk to be checked, others remove
                        var diskExtentsList = diskExtents.Where(ex => ex.DiskNumber == diskIndex).ToList();
                        // Only extents on the current disk are kept, so a volume spanning several
                        // disks is attached to a partition on each disk where one of its extents
                        // starts at a partition's offset.
                        foreach (var currDisk_singleVolExtent in diskExtentsList)
                        {
                            // extent is identified by disknumber & starting sector
                            // Extents are tied to partitions by starting byte offset alone, which
                            // works because the disk number was already filtered; an extent with
                            // no matching partition is silently ignored.
                            if (isGPT)
                            {
                                // get volume extent relative info to diskLayout info
                                // partitions GPT cycle
                                if (((NativeMethods.DiskLayoutGPT)diskLayout).Partitions.Where(part => part.StartingOffset == currDisk_singleVolExtent.StartingOffset).Count() > 0)
                                {
                                    // The Count check above guarantees a match, so FirstOrDefault
                                    // returns a real partition here; if two partitions shared an
                                    // offset, only the first would get the volume.
                                    NativeMethods.PartitionInformationGPT gptInfo = ((NativeMethods.DiskLayoutGPT)diskLayout).Partitions.
                                        Where(part => part.StartingOffset == currDisk_singleVolExtent.StartingOffset).FirstOrDefault();

                                    // add volume entry to gpt partition
                                    gptInfo.volume = vol;
                                    // The encryption record is matched by the same DeviceID string
                                    // as the volume; when the volume is not in the encryptable
                                    // list this is null, which XmlPartitionInfo reports as
                                    // protection status "0".
                                    gptInfo.encVolume = eVolumesList.Where(ev => ev.DeviceID == vol.DeviceID).FirstOrDefault();
                                }
                            }
                            else
                            {
                                // get volume extent relative info to diskLayout info
                                // partitions MBR cycle
                                if (((NativeMethods.DiskLayoutMBR)diskLayout).Partitions.Where(part => part.StartingOffset == currDisk_singleVolExtent.StartingOffset).Count() > 0)
                                {
                                    // Same matching as the GPT branch, but on the MBR partition
                                    // list.
                                    NativeMethods.PartitionInformationMBR mbrInfo = ((NativeMethods.DiskLayoutMBR)diskLayout).Partitions.
                                        Where(part => part.StartingOffset == currDisk_singleVolExtent.StartingOffset).FirstOrDefault();

                                    // add volume entry to mbr partition
                                    mbrInfo.volume = vol;
                                    // Same DeviceID lookup as the GPT branch, so MBR partitions
                                    // carry the encryption record in the same way.
                                    mbrInfo.encVolume = eVolumesList.Where(ev => ev.DeviceID == vol.DeviceID).FirstOrDefault();
                                }
                            }
                        } // diskextentlist cycle end

                    } // volumeslist cycle end

                    // remove last | dentry
                    varglobal.DiskAlert = varglobal.DiskAlert.TrimEnd('|');

                    // Built after all volumes are attached, so each partition element already
                    // includes its volume fields.
                    List<XElement> xmlPartitionList = new List<XElement>();
                    // write partitions info for current disk
                    if (isGPT)
                    {
                        // All GPT partition entries from the layout are emitted, including those
                        // with no volume attached; such entries get empty volume fields.
                        foreach (var partition in ((NativeMethods.DiskLayoutGPT)diskLayout).Partitions)
                        {
                            xmlPartitionList.Add(Disk.XmlPartitionInfo(partition, diskIndex));
                        }
                    }
                    else
                    {
                        // skip extended partitions
                        foreach (var partition in ((NativeMethods.DiskLayoutMBR)diskLayout).Partitions.Where(p => p.PartitionType != 5 && p.PartitionType != 0x0F))
                        {
                            // MBR types 0x05 and 0x0F are extended partition containers, which
                            // hold logical partitions but no file system themselves; the logical
                            // partitions inside them are still emitted.
                            xmlPartitionList.Add(Disk.XmlPartitionInfo(partition, diskIndex));
                        }
                    }

                    // write disk XML
                    XElement xmlDisk = XmlDiskInfo(disk, diskIndex, diskGuid, xmlPartitionList);
                    // The disk element is added only after its partitions are built, so an
                    // exception inside this disk leaves it out of the result.
                    xmlDiskList.Add(xmlDisk);
                }

                // Logged only when every disk was processed without an exception reaching the
                // outer catch.
                Utilities.log("Disk layout got successfully.");
            }
            catch (Exception ex)
            {
                // No exception leaves this method; the caller gets the disks collected before the
                // failure, and the DISKS and SYS_HEALTH ini values written up to that point stay
                // as they are.
                Utilities.log("Error in getting disk layout.");
                Utilities.log("ErrorMessagge: " + ex.Message);
                Utilities.log("ErrorCode: " + ex.HResult.ToString());
                Utilities.log("ErrorStackTrace: " + ex.StackTrace);
            }

            // return all disks collected
            XElement result = new XElement("Disks", xmlDiskList);
            // XElement ignores null content, so an empty list simply yields "<Disks />".
            return result;
        }

        /// <summary>
        /// Writes one ini key per WMI disk property under section "DISK_&lt;index&gt;". Nullable
        /// numbers become an empty string when null, and string properties are passed as they are.
        /// </summary>
        internal static void WriteDiskInfo(Win32_DiskDrive disk, uint? diskIndex, string diskGuid)
        {
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Guid", diskGuid);

            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Caption", disk.Caption);
            // Capability descriptions are joined with "|", e.g. two entries become "Random
            // Access|Supports Writing".
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Capabilities", disk.CapabilityDescriptions != null ? string.Join("|", disk.CapabilityDescriptions) : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Status", disk.Status);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Size", disk.Size != null ? disk.Size.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "BytesPerSector", disk.BytesPerSector != null ? disk.BytesPerSector.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Description", disk.Description);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "FirmwareRevision", disk.FirmwareRevision);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "InterfaceType", disk.InterfaceType);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "MediaType", disk.MediaType);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Model", disk.Model);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "NofPartitions", disk.Partitions != null ? disk.Partitions.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SCSIBus", disk.SCSIBus != null ? disk.SCSIBus.ToString() : "");
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SerialNumber", disk.SerialNumber);
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "SectorsPerTrack", disk.SectorsPerTrack != null ? disk.SectorsPerTrack.ToString() : "");
            // IsGPT is set only in the GPT branch of GetDisksLayout, so a disk that was not
            // processed there reads as MBR.
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Type", disk.IsGPT ? "GPT" : "MBR");
        }

        /// <summary>
        /// Writes one ini value "Partition_&lt;Index&gt;" built from a WMI partition: eight
        /// partition fields then nine volume fields, all pipe-separated.
        /// </summary>
        internal static void WritePartitionInfo(Win32_DiskPartition partition, uint? diskIndex)
        {
            // writing in ini the following partition info:
            // Type, Size, BlockSize, NumberOfBlocks, StartingOffset, Primary, Bootable, BootPartition
            // File System, Type, FreeSpace, Capacity, Label
            string info = string.Join("|",
                partition.Type.Replace(" ", ""),
                partition.Size != null ? partition.Size.ToString() : "",
                partition.BlockSize.ToString(),
                partition.NumberOfBlocks.ToString(),
                partition.StartingOffset.ToString(),
                partition.PrimaryPartition.ToString(),
                partition.Bootable.ToString(),
                partition.BootPartition.ToString()
                );

            // volume attached to current partition
            string volinfo = string.Join("|", new string[9]);
            // The default is nine empty fields (eight pipes), so an entry without a volume has the
            // same number of columns as one with a volume.
            if (partition.volume != null)
            {
                // Nine volume fields, matching the placeholder count; the last one is "WIN" for
                // the OS volume and empty otherwise.
                volinfo = string.Join("|",
                    partition.volume.FileSystem,
                    partition.volume.DriveType.ToString(),
                    partition.volume.FreeSpace.ToString(),
                    partition.volume.Capacity.ToString(),
                    partition.volume.Label,
                    partition.volume.BlockSize.ToString(),
                    partition.volume.DriveLetter,
                    partition.volume.DeviceID,
                    partition.volume.IsWinVolume ? "WIN":""
                    );
            }
            // Joins the two halves with one more pipe, giving 17 columns in total.
            info = string.Join("|", info, volinfo);

            // writing a line in ini file [DISK_i] section like: Partition_j=PrimaryGPTData,152993792,512,298816,281600,True,True,0
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + partition.Index.ToString(), info);
        }

        /// <summary>
        /// Same ini layout as the WMI overload but from the native layout: four partition fields
        /// (number, offset, length, GPT type name), then nine volume fields.
        /// </summary>
        internal static void WritePartitionInfo(NativeMethods.PartitionInformation partition, uint? diskIndex)
        {
            // writing in ini partition info:
            // For GPT PartitionNumber, StartingOffset, PartitionLength
            // For MBR PartitionNumber, StartingOffset, PartitionLength
            string info = "";
            // An exact runtime type comparison: an object of any other type, even a subclass,
            // leaves the four partition fields as a single empty string.
            if (partition.GetType() == typeof(NativeMethods.PartitionInformationGPT))
            {
                NativeMethods.PartitionInformationGPT pgpt = (NativeMethods.PartitionInformationGPT)partition;
                // The fourth column is the name that GptPartitionType.GetGptPartitionStyle gives
                // for the partition type GUID.
                info = string.Join("|",
                    pgpt.PartitionNumber.ToString(),
                    pgpt.StartingOffset.ToString(),
                    pgpt.PartitionLength.ToString(),
                    GptPartitionType.GetGptPartitionStyle(pgpt.PartitionType)
                    );
            }
            else if (partition.GetType() == typeof(NativeMethods.PartitionInformationMBR))
            {
                NativeMethods.PartitionInformationMBR pmbr = (NativeMethods.PartitionInformationMBR)partition;
                // MBR entries get an empty fourth column so their volume fields start at the same
                // position as in GPT entries.
                info = string.Join("|",
                    pmbr.PartitionNumber.ToString(),
                    pmbr.StartingOffset.ToString(),
                    pmbr.PartitionLength.ToString(),
                    ""
                    );
            }

            // volume attached to current partition
            string volinfo = string.Join("|", new string[9]);
            // Filled only if GetDisksLayout attached a volume whose extent starts at this
            // partition's offset; otherwise the nine empty placeholders stay.
            if (partition.volume != null)
            {
                volinfo = string.Join("|",
                    partition.volume.FileSystem,
                    partition.volume.DriveType.ToString(),
                    partition.volume.FreeSpace.ToString(),
                    partition.volume.Capacity.ToString(),
                    partition.volume.Label,
                    partition.volume.BlockSize.ToString(),
                    partition.volume.DriveLetter,
                    partition.volume.DeviceID,
                    partition.volume.IsWinVolume ? "WIN" : ""
                    );
            }
            // Gives 13 pipe-separated columns: four partition fields and nine volume fields.
            info = string.Join("|", info, volinfo);

            // writing a line in ini file [DISK_i] section like: Partition_j=PrimaryGPTData,152993792,512,298816,281600
            varglobal.ini.IniWriteValue("DISK_" + diskIndex, "Partition_" + partition.PartitionNumber.ToString(), info);
        }

        /// <summary>
        /// Builds one "Partition" element with fixed child names; every child is always present,
        /// holding an empty string when the data is missing, so readers can rely on the element
        /// set.
        /// </summary>
        internal static XElement XmlPartitionInfo(NativeMethods.PartitionInformation partition, uint? diskIndex)
        {
            // partition info:
            // For GPT PartitionNumber, StartingOffset, PartitionLength
            // For MBR PartitionNumber, StartingOffset, PartitionLength
            string pnumber = "";
            string pstartingOffset = "";
            string ppartitionLength = "";
            string ppartitionStyle = "";
            // Exact type check, as in WritePartitionInfo; an unmatched type leaves offset, length
            // and style empty.
            if (partition.GetType() == typeof(NativeMethods.PartitionInformationGPT))
            {
                NativeMethods.PartitionInformationGPT pgpt = (NativeMethods.PartitionInformationGPT)partition;
                pnumber = pgpt.PartitionNumber.ToString();
                pstartingOffset = pgpt.StartingOffset.ToString();
                ppartitionLength = pgpt.PartitionLength.ToString();
                // The GPT type GUID is turned into a name here; MBR partitions leave this child
                // empty.
                ppartitionStyle = GptPartitionType.GetGptPartitionStyle(pgpt.PartitionType);
            }
            else if (partition.GetType() == typeof(NativeMethods.PartitionInformationMBR))
            {
                NativeMethods.PartitionInformationMBR pmbr = (NativeMethods.PartitionInformationMBR)partition;
                pnumber = pmbr.PartitionNumber.ToString();
                pstartingOffset = pmbr.StartingOffset.ToString();
                ppartitionLength = pmbr.PartitionLength.ToString();
                ppartitionStyle = "";
            }

            // volume attached to current partition
            string vol_fileSystem = "";
            string vol_driveType = "";
            string vol_freeSpace = "";
            string vol_capacity = "";
            string vol_label = "";
            string vol_blockSize = "";
            string vol_driveLetter = "";
            string vol_deviceID = "";
            string vol_isWinVolume = "";
            string vol_protectionStatus = "";
            // Volume fields stay empty when no volume was attached, which happens for partitions
            // without a file-system volume or when the extent query for that volume failed.
            if (partition.volume != null)
            {
                vol_fileSystem = partition.volume.FileSystem;
                vol_driveType = partition.volume.DriveType.ToString();
                vol_freeSpace = partition.volume.FreeSpace.ToString();
                vol_capacity = partition.volume.Capacity.ToString();
                vol_label = partition.volume.Label;
                vol_blockSize = partition.volume.BlockSize.ToString();
                vol_driveLetter = partition.volume.DriveLetter;
                vol_deviceID = partition.volume.DeviceID;
                vol_isWinVolume = partition.volume.IsWinVolume ? "WIN" : "";
                // With a volume but no encryption record the status is "0"; with no volume at all
                // it stays empty, so the two cases can be told apart.
                if (partition.encVolume != null)
                    vol_protectionStatus = partition.encVolume.ProtectionStatus.ToString();
                else
                    vol_protectionStatus = "0";
            }

            // The Index attribute comes straight from PartitionNumber, which the two partition
            // types share.
            XElement result = new XElement("Partition",
                new XAttribute("Index", partition.PartitionNumber),
                new XElement("startingOffset", pstartingOffset),
                new XElement("partitionLength", ppartitionLength),
                new XElement("gptPartitionStyle", ppartitionStyle),
                new XElement("volumeFileSystem", vol_fileSystem),
                new XElement("volumeDriveType", vol_driveType),
                new XElement("volumeFreeSpace", vol_freeSpace),
                new XElement("volumeCapacity", vol_capacity),
                new XElement("volumeLabel", vol_label),
                new XElement("volumeBlockSize", vol_blockSize),
                new XElement("volumeDriveLetter", vol_driveLetter),
                new XElement("volumeDeviceID", vol_deviceID),
                new XElement("volumeIsWinVolume", vol_isWinVolume),
                new XElement("volumeProtectionStatus", vol_protectionStatus)
            );
            return result;
        }

        /// <summary>
        /// Builds one "Disk" element from WMI properties plus the identifier and partition elements
        /// prepared by GetDisksLayout. A null partition list yields an empty "Partitions" child,
        /// because XElement ignores null content.
        /// </summary>
        internal static XElement XmlDiskInfo(Win32_DiskDrive disk, uint? diskIndex, string diskGuid, List<XElement> partitionXmlList)
        {
            // Nullable numbers are written as an empty string when null, the same convention
            // WriteDiskInfo uses.
            XElement result = new XElement("Disk",
                new XAttribute("Index", diskIndex),
                new XAttribute("Guid", diskGuid),
                new XElement("Caption", disk.Caption),
                new XElement("Status", disk.Status),
                new XElement("BytesPerSector", disk.BytesPerSector != null ? disk.BytesPerSector.ToString() : ""),
                new XElement("Model", disk.Model),
                new XElement("NofPartitions", disk.Partitions != null ? disk.Partitions.ToString() : ""),
                new XElement("Size", disk.Size != null ? disk.Size.ToString() : ""),
                new XElement("SectorsPerTrack", disk.SectorsPerTrack != null ? disk.SectorsPerTrack.ToString() : ""),
                new XElement("Type", disk.IsGPT ? "GPT" : "MBR"),
                new XElement("Partitions", partitionXmlList)
            );
            return result;
        }
    }
}
