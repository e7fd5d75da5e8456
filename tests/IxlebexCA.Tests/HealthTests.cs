using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using service.ITFunctions;
using service.ITFunctions.WMIWin32Classes;
using service.NativeClasses;
using service.Utility;
using Xunit;

namespace IxlebexCA.Tests
{
    public class HealthTests
    {
        private static readonly Guid BasicData = new Guid("EBD0A0A2-B9E5-4433-87C0-68B6B72699C7");

        [Fact]
        public void MemoryIsOverloadedBelowTenPercentAvailable()
        {
            Assert.True(PhysicalMemory.IsMemoryOverload(1000, 99));
            Assert.False(PhysicalMemory.IsMemoryOverload(1000, 100));
        }

        [Fact]
        public void GptLayoutXmlCarriesVolumesAndProtection()
        {
            var withEncryption = new NativeMethods.PartitionInformationGPT
            {
                PartitionNumber = 1, StartingOffset = 1048576, PartitionLength = 4096, PartitionType = BasicData,
                volume = new Win32_Volume { FileSystem = "NTFS", DriveLetter = "C:", DeviceID = @"\\?\Volume{1}\", IsWinVolume = true },
                encVolume = new Win32_EncryptableVolume { ProtectionStatus = 1 }
            };
            var withoutEncryption = new NativeMethods.PartitionInformationGPT
            {
                PartitionNumber = 2, PartitionType = BasicData, volume = new Win32_Volume { DriveLetter = "D:" }
            };
            var withoutVolume = new NativeMethods.PartitionInformationGPT { PartitionNumber = 3, PartitionType = Guid.NewGuid() };
            var layout = new NativeMethods.DiskLayoutGPT { DiskPartitionStyle = NativeMethods.PARTITION_STYLE.PARTITION_STYLE_GPT, DiskId = Guid.NewGuid() };
            layout.Partitions.AddRange(new[] { withEncryption, withoutEncryption, withoutVolume });

            var disk = new Win32_DiskDrive { Model = "Disk model", IsGPT = true };
            XElement xml = Disk.XmlDiskInfo(disk, 0, layout.DiskId.ToString(), layout.Partitions.Select(p => Disk.XmlPartitionInfo(p, 0)).ToList());

            Assert.Equal("GPT", (string)xml.Element("Type"));
            Assert.Equal(layout.DiskId.ToString(), (string)xml.Attribute("Guid"));
            var parts = xml.Element("Partitions").Elements("Partition").ToList();
            Assert.Equal(new[] { "1", "2", "3" }, parts.Select(p => (string)p.Attribute("Index")));
            Assert.Equal("1048576", (string)parts[0].Element("startingOffset"));
            Assert.Equal("Basic Data", (string)parts[0].Element("gptPartitionStyle"));
            Assert.Equal("WIN", (string)parts[0].Element("volumeIsWinVolume"));
            Assert.Equal(new[] { "1", "0", "" }, parts.Select(p => (string)p.Element("volumeProtectionStatus")));
        }

        [Fact]
        public void MbrLayoutXmlHasNoGptStyle()
        {
            var partition = new NativeMethods.PartitionInformationMBR { PartitionNumber = 1, StartingOffset = 32256, PartitionType = 7 };
            var disk = new Win32_DiskDrive();
            XElement xml = Disk.XmlDiskInfo(disk, 1, "305419896", new List<XElement> { Disk.XmlPartitionInfo(partition, 1) });
            Assert.Equal("MBR", (string)xml.Element("Type"));
            XElement part = xml.Element("Partitions").Element("Partition");
            Assert.Equal("32256", (string)part.Element("startingOffset"));
            Assert.Equal("", (string)part.Element("gptPartitionStyle"));
            Assert.Equal("", (string)part.Element("volumeProtectionStatus"));
        }

        [Fact]
        public void GptPartitionTypeNames()
        {
            Assert.Equal("EFI System", GptPartitionType.GetGptPartitionStyle(new Guid("C12A7328-F81F-11D2-BA4B-00A0C93EC93B")));
            Assert.Equal("Unknown", GptPartitionType.GetGptPartitionStyle(new Guid("11111111-2222-3333-4444-555555555555")));
        }

        [Fact]
        public void NoRemoteCommandAppliesNothing()
        {
            Assert.Null(IxlebexRemoteCommands.ApplyCommand(0, ""));
        }
    }
}
