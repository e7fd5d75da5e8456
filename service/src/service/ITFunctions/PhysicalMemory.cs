using Microsoft.VisualBasic.Devices;

namespace service.ITFunctions
{
    public class PhysicalMemory
    {
        /// <summary>
        /// Memory counts as overloaded when less than 10% of the physical memory is available.
        /// </summary>
        public static bool IsMemoryOverload()
        {
            ComputerInfo info = new ComputerInfo();
            return IsMemoryOverload(info.TotalPhysicalMemory, info.AvailablePhysicalMemory);
        }

        internal static bool IsMemoryOverload(ulong total, ulong available)
        {
            return (double)available / (double)total < 0.10;
        }
    }
}
