using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace HelperLibrary
{
    /// <summary>
    /// Hardware ids of this machine. CPU and disk ids come from WMI, which is Windows only;
    /// elsewhere those calls throw and the caller decides what to do.
    /// </summary>
    public static class HardwareInfo
    {
        public static List<string> GetCPUIds()
        {
            return QueryWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
        }

        public static List<string> GetHardDiskSerials()
        {
            return QueryWmi("SELECT SerialNumber FROM Win32_PhysicalMedia", "SerialNumber");
        }

        /// <summary>
        /// MAC addresses as hex digits, of the adapters of the given type, or of every adapter
        /// when interfaceType is null; adapters without an address are left out.
        /// </summary>
        public static List<string> GetMacAddresses(NetworkInterfaceType? interfaceType)
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => interfaceType == null || n.NetworkInterfaceType == interfaceType)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(mac => !string.IsNullOrEmpty(mac) && mac.Trim('0').Length > 0)
                .Distinct()
                .ToList();
        }

        private static List<string> QueryWmi(string query, string property)
        {
            var values = new List<string>();
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementBaseObject item in searcher.Get())
                {
                    var value = Convert.ToString(item[property])?.Trim();
                    if (!string.IsNullOrEmpty(value))
                        values.Add(value);
                }
            }
            return values;
        }
    }
}
