using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using service.ITFunctions.WMIWin32Classes;

namespace service.NativeClasses
{
    /// <summary>
    /// kernel32 calls for the disk IOCTLs, and the managed shapes Win32Wrapper fills from their
    /// output buffers.
    /// </summary>
    public class NativeMethods
    {
        internal const uint GENERIC_READ = 0x80000000;
        internal const uint FILE_SHARE_READ = 0x00000001;
        internal const uint FILE_SHARE_WRITE = 0x00000002;
        internal const uint OPEN_EXISTING = 3;
        internal const uint IOCTL_DISK_GET_DRIVE_LAYOUT_EX = 0x00070050;
        internal const uint IOCTL_VOLUME_GET_VOLUME_DISK_EXTENTS = 0x00560000;
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const int ERROR_MORE_DATA = 234;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            [Out] byte[] lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        public enum PARTITION_STYLE : int
        {
            PARTITION_STYLE_MBR = 0,
            PARTITION_STYLE_GPT = 1,
            PARTITION_STYLE_RAW = 2
        }

        public class DiskLayout
        {
            public PARTITION_STYLE DiskPartitionStyle;
        }

        public class DiskLayoutGPT : DiskLayout
        {
            public Guid DiskId;
            public List<PartitionInformationGPT> Partitions = new List<PartitionInformationGPT>();
        }

        public class DiskLayoutMBR : DiskLayout
        {
            public uint Signature;
            public List<PartitionInformationMBR> Partitions = new List<PartitionInformationMBR>();
        }

        /// <summary>
        /// A partition entry of the drive layout. Disk attaches the volume whose extent starts at
        /// the partition's offset, and that volume's encryption entry.
        /// </summary>
        public class PartitionInformation
        {
            public uint PartitionNumber;
            public long StartingOffset;
            public long PartitionLength;
            public Win32_Volume volume;
            public Win32_EncryptableVolume encVolume;
        }

        public class PartitionInformationGPT : PartitionInformation
        {
            public Guid PartitionType;
        }

        public class PartitionInformationMBR : PartitionInformation
        {
            public byte PartitionType;
        }

        public struct DiskExtent
        {
            public uint DiskNumber;
            public long StartingOffset;
            public long ExtentLength;
        }
    }
}
