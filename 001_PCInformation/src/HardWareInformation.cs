/*
 * Builds a status snapshot of this PC from the environment, the registry, WMI, the network
 * adapters, the fixed drives and local JSON files. Nothing is cached, so each get queries its
 * source again. All network values come from the one adapter that GetNetworkInterface picks, and
 * GetAddress chooses an address on it. WMI values come from the first instance that GetWmiObjects
 * returns. A missing key, adapter, address or instance surfaces as an exception from the getter
 * that needed it.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace PCInformation
{
    /// <summary>
    /// Reads the PC status snapshot; every property is read when asked, and a property whose
    /// source fails throws, so PCItemsInfo leaves that key out.
    /// </summary>
    public class HardWareInformation : IPCStatusInfo
    {
        public string tenant_id
        {
            get
            {
                // Opens the ID service for this single lookup and disposes of it afterwards. The
                // key passed in is the enum member's name as text.
                using (PCAgentIDService idService = new PCAgentIDService())
                {
                    return idService.GetValue(PCAgentIDType.tenant_id.ToString()).ToString();
                }
            }
        }

        public DateTime log_time { get { return DateTime.Now; } }

        /// <summary>
        /// Both update times read LastSuccessTime under a Windows Update Results subkey: "Install"
        /// here and "Detect" below.
        /// </summary>
        public DateTime last_install_update { get { return GetWindowsUpdateTime("Install"); } }

        public DateTime last_search_update { get { return GetWindowsUpdateTime("Detect"); } }

        /// <summary>
        /// Returns the raw PCSystemType number as text, not a name.
        /// </summary>
        public string hardware_type { get { return GetWmiValue("Win32_ComputerSystem", "PCSystemType").ToString(); } }

        public List<ApplicationNameInfo> applications
        {
            get
            {
                var names = new List<ApplicationNameInfo>();
                // Walks every uninstall registry path that HttpClientUtility supplies. A missing
                // path adds nothing, because of the empty-array fallback. Subkeys without a
                // DisplayName are skipped. Names are not de-duplicated, so an application
                // registered under two paths is listed twice.
                foreach (string path in HttpClientUtility.GetWindowsInstallerPath())
                {
                    using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(path))
                    {
                        foreach (string sub in uninstall?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey app = uninstall.OpenSubKey(sub))
                            {
                                string name = app?.GetValue("DisplayName")?.ToString();
                                if (!string.IsNullOrEmpty(name))
                                {
                                    names.Add(new ApplicationNameInfo { name = name });
                                }
                            }
                        }
                    }
                }
                return names;
            }
        }

        public string name { get { return Environment.MachineName; } }

        /// <summary>
        /// Sums the fixed, ready drives, and storage enumerates the drives again on each call. For
        /// example, drives with 100 GB and 400 GB free give 500 GB.
        /// </summary>
        public long avail_storage_size { get { return storage.Sum(s => s.avail_storage_size); } }

        public long all_storage_size { get { return storage.Sum(s => s.all_storage_size); } }

        public string ipaddress { get { return GetAddress(AddressFamily.InterNetwork).Address.ToString(); } }

        public string ipaddress_v6 { get { return GetAddress(AddressFamily.InterNetworkV6).Address.ToString(); } }

        /// <summary>
        /// PhysicalAddress.ToString gives the hex digits with no separators, for example
        /// 001122334455.
        /// </summary>
        public string macaddress { get { return GetNetworkInterface().GetPhysicalAddress().ToString(); } }

        public string os_platform { get { return Environment.OSVersion.Platform.ToString(); } }

        public string os_major_version { get { return Environment.OSVersion.Version.Major.ToString(); } }

        public string os_minor_version { get { return Environment.OSVersion.Version.Minor.ToString(); } }

        public string os_build { get { return Environment.OSVersion.Version.Build.ToString(); } }

        public string os_revision { get { return Environment.OSVersion.Version.Revision.ToString(); } }

        public string os_servicepack { get { return Environment.OSVersion.ServicePack; } }

        public string os_major_revision { get { return Environment.OSVersion.Version.MajorRevision.ToString(); } }

        public string os_minor_revision { get { return Environment.OSVersion.Version.MinorRevision.ToString(); } }

        public string os_language { get { return CultureInfo.InstalledUICulture.EnglishName; } }

        /// <summary>
        /// Trim removes the padding that processor names can carry. Only the first processor
        /// instance is read.
        /// </summary>
        public string cpu_name { get { return GetWmiValue("Win32_Processor", "Name").ToString().Trim(); } }

        /// <summary>
        /// Counts the cores of the first Win32_Processor instance only.
        /// cpu_logical_processor_number counts every logical processor the runtime sees.
        /// </summary>
        public int cpu_core_number { get { return Convert.ToInt32(GetWmiValue("Win32_Processor", "NumberOfCores")); } }

        public int cpu_logical_processor_number { get { return Environment.ProcessorCount; } }

        public long memory { get { return Convert.ToInt64(GetWmiValue("Win32_ComputerSystem", "TotalPhysicalMemory")); } }

        public string computer_name { get { return Environment.MachineName; } }

        /// <summary>
        /// Sent as the text "true" or "false", not as a bool.
        /// </summary>
        public string is64bitoperatingsystem { get { return Environment.Is64BitOperatingSystem ? "true" : "false"; } }

        public string username { get { return Environment.UserName; } }

        public string domainname { get { return Environment.UserDomainName; } }

        public List<StorageInfo> storage
        {
            get
            {
                // IsReady filters out drives whose sizes cannot be read, because
                // AvailableFreeSpace and TotalSize throw on a drive that is not ready.
                return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                    .Select(d => new StorageInfo { name = d.Name, avail_storage_size = d.AvailableFreeSpace, all_storage_size = d.TotalSize })
                    .ToList();
            }
        }

        /// <summary>
        /// The number of desktop monitor instances WMI reports, as text.
        /// </summary>
        public string monitorscount { get { return GetWmiObjects("Win32_DesktopMonitor").Count.ToString(); } }

        public List<string> devicelist
        {
            // Devices whose Name is null are dropped, so the list holds names only.
            get { return GetWmiObjects("Win32_PnPEntity").Select(d => d["Name"]?.ToString()).Where(n => n != null).ToList(); }
        }

        /// <summary>
        /// The DHCP server addresses are joined with commas. The result is an empty string when
        /// there are none.
        /// </summary>
        public string dhcp { get { return string.Join(",", GetNetworkInterface().GetIPProperties().DhcpServerAddresses); } }

        public string pc_model_name { get { return GetWmiValue("Win32_ComputerSystem", "Model").ToString(); } }

        public string pc_serial_number { get { return GetWmiValue("Win32_BIOS", "SerialNumber").ToString(); } }

        public string pcportal_version
        {
            get { return NuGetJsonConverter.DeserializeJsonfile<PcPortalData>(HttpClientUtility.GetPCPortalFilePath()).version; }
        }

        /// <summary>
        /// The thermal zone reports tenths of a kelvin; the value is given in degrees Celsius.
        /// </summary>
        public double cpu_temperature
        {
            // Reads the first thermal zone in the root\WMI namespace. For example, a raw 3032
            // gives 303.2 K, and 303.2 − 273.15 gives 30.05 °C.
            get { return Convert.ToDouble(GetWmiValue("MSAcpi_ThermalZoneTemperature", "CurrentTemperature", @"root\WMI")) / 10 - 273.15; }
        }

        public DateTime cpu_temperature_date
        {
            get
            {
                // The result is discarded. The query is made so that this getter throws whenever
                // the temperature cannot be read, which means a date is reported only alongside a
                // readable temperature.
                GetWmiValue("MSAcpi_ThermalZoneTemperature", "CurrentTemperature", @"root\WMI");
                return DateTime.Now;
            }
        }

        public bool dhcp_enabled { get { return GetNetworkInterface().GetIPProperties().GetIPv4Properties().IsDhcpEnabled; } }

        /// <summary>
        /// The mask of the first IPv4 address on the chosen adapter, the same address that
        /// ipaddress reports.
        /// </summary>
        public string ipv4_subnet { get { return GetAddress(AddressFamily.InterNetwork).IPv4Mask.ToString(); } }

        public int ipv6_prefix_length { get { return GetAddress(AddressFamily.InterNetworkV6).PrefixLength; } }

        /// <summary>
        /// True when a device listed in the device file is in this PC's IPv4 subnet, false when
        /// none is, null without the file.
        /// </summary>
        public bool? inside_office
        {
            get
            {
                // Without the device file the answer is null, neither true nor false.
                if (!File.Exists(HttpClientUtility.GetDevicelistpath()))
                {
                    return null;
                }
                DeviceList devices = NuGetJsonConverter.DeserializeJsonfile<DeviceList>(HttpClientUtility.GetDevicelistpath());
                UnicastIPAddressInformation address = GetAddress(AddressFamily.InterNetwork);
                byte[] mask = address.IPv4Mask.GetAddressBytes();
                byte[] own = address.Address.GetAddressBytes();
                return (devices?.device_list ?? new List<Device>()).Any(device =>
                {
                    IPAddress ip;
                    // Devices with no info, an unparsable ip or a non-IPv4 address never count as
                    // inside.
                    if (device.device_info == null || !IPAddress.TryParse(device.device_info.ip, out ip)
                        || ip.AddressFamily != AddressFamily.InterNetwork)
                    {
                        return false;
                    }
                    byte[] other = ip.GetAddressBytes();
                    return Enumerable.Range(0, 4).All(i => (other[i] & mask[i]) == (own[i] & mask[i]));
                });
            }
        }

        public string reg_cpu_name
        {
            get
            {
                // Reads the processor name from the registry path that HttpClientUtility supplies,
                // trimmed in the same way as cpu_name.
                using (RegistryKey cpu = Registry.LocalMachine.OpenSubKey(HttpClientUtility.GetCPUNameLocationPath()))
                {
                    return cpu.GetValue("ProcessorNameString").ToString().Trim();
                }
            }
        }

        private static DateTime GetWindowsUpdateTime(string result)
        {
            // The result argument selects the Results subkey, either Install or Detect.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                $@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\Results\{result}"))
            {
                // Parsed with the invariant culture, so the stored text is read the same way
                // whatever the machine's locale.
                return DateTime.Parse(key.GetValue("LastSuccessTime").ToString(), CultureInfo.InvariantCulture);
            }
        }

        private static NetworkInterface GetNetworkInterface()
        {
            // Takes the first adapter that is up and is not loopback, in the order the system
            // lists adapters. First throws when there is no such adapter.
            return NetworkInterface.GetAllNetworkInterfaces().First(n => n.OperationalStatus == OperationalStatus.Up
                && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }

        private static UnicastIPAddressInformation GetAddress(AddressFamily family)
        {
            // First throws when the adapter has no address of the requested family, for example on
            // a machine with no IPv6 address.
            return GetNetworkInterface().GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == family);
        }

        private static List<ManagementBaseObject> GetWmiObjects(string className, string scope = @"root\cimv2")
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, $"select * from {className}"))
            {
                // ToList fills the list before the searcher is disposed, so callers get objects
                // that are already fetched. The scope defaults to root\cimv2.
                return searcher.Get().Cast<ManagementBaseObject>().ToList();
            }
        }

        private static object GetWmiValue(string className, string property, string scope = @"root\cimv2")
        {
            // Only the first instance is used, so on a machine with several processors or BIOS
            // entries the others are ignored.
            return GetWmiObjects(className, scope).First()[property];
        }
    }
}
