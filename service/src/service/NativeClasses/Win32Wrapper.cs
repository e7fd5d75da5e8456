using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using service.NativeClasses.WrapperStatus;

namespace service.NativeClasses
{
    /// <summary>
    /// Opens disks and volumes and reads their layout and extents through DeviceIoControl.
    /// </summary>
    public static class Win32Wrapper
    {
        // Sizes and offsets of the x64 and x86 layouts of the structures (both align the same).
        private const int DRIVE_LAYOUT_HEADER = 48;     // DRIVE_LAYOUT_INFORMATION_EX up to PartitionEntry
        private const int PARTITION_INFORMATION_EX = 144;
        private const int VOLUME_DISK_EXTENTS_HEADER = 8;
        private const int DISK_EXTENT = 24;

        /// <summary>
        /// Opens a disk ("\\.\PHYSICALDRIVE0") or a volume ("\\?\Volume{...}") for reading,
        /// shared with other readers and writers.
        /// </summary>
        public static SafeFileHandle OpenSharedHandle(string path)
        {
            SafeFileHandle handle = NativeMethods.CreateFile(path, NativeMethods.GENERIC_READ,
                NativeMethods.FILE_SHARE_READ | NativeMethods.FILE_SHARE_WRITE, IntPtr.Zero, NativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32WrapperException("CreateFile " + path);
            return handle;
        }

        /// <summary>
        /// The disk's partition table, or null when the disk gives none.
        /// </summary>
        public static NativeMethods.DiskLayout GetDriveLayout(SafeFileHandle handle)
        {
            byte[] buffer = Query(handle, NativeMethods.IOCTL_DISK_GET_DRIVE_LAYOUT_EX, DRIVE_LAYOUT_HEADER + 4 * PARTITION_INFORMATION_EX, false);
            if (buffer == null)
                return null;
            var style = (NativeMethods.PARTITION_STYLE)BitConverter.ToInt32(buffer, 0);
            int count = BitConverter.ToInt32(buffer, 4);
            if (style == NativeMethods.PARTITION_STYLE.PARTITION_STYLE_GPT)
            {
                var gpt = new NativeMethods.DiskLayoutGPT { DiskPartitionStyle = style, DiskId = ReadGuid(buffer, 8) };
                for (int i = 0; i < count; i++)
                {
                    int p = DRIVE_LAYOUT_HEADER + i * PARTITION_INFORMATION_EX;
                    var part = new NativeMethods.PartitionInformationGPT { PartitionType = ReadGuid(buffer, p + 32) };
                    ReadPartition(buffer, p, part);
                    gpt.Partitions.Add(part);
                }
                return gpt;
            }
            if (style == NativeMethods.PARTITION_STYLE.PARTITION_STYLE_MBR)
            {
                var mbr = new NativeMethods.DiskLayoutMBR { DiskPartitionStyle = style, Signature = BitConverter.ToUInt32(buffer, 8) };
                for (int i = 0; i < count; i++)
                {
                    int p = DRIVE_LAYOUT_HEADER + i * PARTITION_INFORMATION_EX;
                    var part = new NativeMethods.PartitionInformationMBR { PartitionType = buffer[p + 32] };
                    ReadPartition(buffer, p, part);
                    // Unused MBR slots are reported with type 0 and number 0.
                    if (part.PartitionNumber != 0)
                        mbr.Partitions.Add(part);
                }
                return mbr;
            }
            return null;
        }

        /// <summary>
        /// The disk extents a volume lies on. Throws when the volume cannot be queried.
        /// </summary>
        public static NativeMethods.DiskExtent[] GetDiskExtents(SafeFileHandle handle)
        {
            byte[] buffer = Query(handle, NativeMethods.IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS, VOLUME_DISK_EXTENTS_HEADER + DISK_EXTENT, true);
            int count = BitConverter.ToInt32(buffer, 0);
            var extents = new NativeMethods.DiskExtent[count];
            for (int i = 0; i < count; i++)
            {
                int e = VOLUME_DISK_EXTENTS_HEADER + i * DISK_EXTENT;
                extents[i] = new NativeMethods.DiskExtent
                {
                    DiskNumber = BitConverter.ToUInt32(buffer, e),
                    StartingOffset = BitConverter.ToInt64(buffer, e + 8),
                    ExtentLength = BitConverter.ToInt64(buffer, e + 16)
                };
            }
            return extents;
        }

        /// <summary>
        /// Calls the IOCTL, growing the buffer while the driver asks for more room.
        /// </summary>
        private static byte[] Query(SafeFileHandle handle, uint ioctl, int size, bool throwOnError)
        {
            while (true)
            {
                byte[] buffer = new byte[size];
                uint returned;
                if (NativeMethods.DeviceIoControl(handle, ioctl, IntPtr.Zero, 0, buffer, (uint)size, out returned, IntPtr.Zero))
                    return buffer;
                int error = Marshal.GetLastWin32Error();
                if (error == NativeMethods.ERROR_INSUFFICIENT_BUFFER || error == NativeMethods.ERROR_MORE_DATA)
                {
                    size *= 2;
                    continue;
                }
                if (throwOnError)
                    throw new Win32WrapperException(error, "DeviceIoControl 0x" + ioctl.ToString("X8"));
                return null;
            }
        }

        private static void ReadPartition(byte[] buffer, int p, NativeMethods.PartitionInformation part)
        {
            part.StartingOffset = BitConverter.ToInt64(buffer, p + 8);
            part.PartitionLength = BitConverter.ToInt64(buffer, p + 16);
            part.PartitionNumber = BitConverter.ToUInt32(buffer, p + 24);
        }

        private static Guid ReadGuid(byte[] buffer, int offset)
        {
            byte[] guid = new byte[16];
            Buffer.BlockCopy(buffer, offset, guid, 0, 16);
            return new Guid(guid);
        }
    }

    /// <summary>
    /// Names of the GPT partition types Windows uses.
    /// </summary>
    public static class GptPartitionType
    {
        public static string GetGptPartitionStyle(Guid partitionType)
        {
            switch (partitionType.ToString().ToUpperInvariant())
            {
                case "C12A7328-F81F-11D2-BA4B-00A0C93EC93B": return "EFI System";
                case "E3C9E316-0B5C-4DB8-817D-F92DF00215AE": return "Microsoft Reserved";
                case "EBD0A0A2-B9E5-4433-87C0-68B6B72699C7": return "Basic Data";
                case "DE94BBA4-06D1-4D40-A16A-BFD50179D6AC": return "Windows Recovery";
                case "5808C8AA-7E8F-42E0-85D2-E1E90434CFB3": return "LDM Metadata";
                case "AF9B60A0-1431-4F62-BC68-3311714A69AD": return "LDM Data";
                case "E75CAF8F-F680-4CEE-AFA3-B001E56EFC2D": return "Storage Spaces";
                case "00000000-0000-0000-0000-000000000000": return "Unused";
                default: return "Unknown";
            }
        }
    }
}

namespace service.NativeClasses.WrapperStatus
{
    /// <summary>
    /// A failed kernel32 call of Win32Wrapper, with its Win32 error code.
    /// </summary>
    public class Win32WrapperException : Win32Exception
    {
        public Win32WrapperException(string call)
            : this(Marshal.GetLastWin32Error(), call)
        {
        }

        public Win32WrapperException(int error, string call)
            : base(error, call + " failed with error " + error)
        {
        }
    }
}
