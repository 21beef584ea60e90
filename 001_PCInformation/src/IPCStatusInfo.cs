using APIConnector;
using System;
using System.Collections.Generic;

namespace PCInformation
{
    /// <summary>
    /// Read-only status and inventory report for one office computer.
    /// </summary>
    public interface IPCStatusInfo
    {
        string tenant_id { get; }

        /// <summary>
        /// Last Log Time
        /// </summary>
        DateTime log_time { get; }

        /// <summary>
        /// Lastest date of OS Update or App Install.
        /// </summary>
        DateTime last_install_update { get; }

        /// <summary>
        /// Lastest date of Windows Update checked.
        /// </summary>
        DateTime last_search_update { get; }

        /// <summary>
        /// hardware type
        /// </summary>
        string hardware_type { get; }

        /// <summary>
        /// to get the  application list.
        /// </summary>
        List<ApplicationNameInfo> applications { get; }

        /// <summary>
        /// PC Name
        /// </summary>
        string name { get; }

        /// <summary>
        /// PC Avail. Storage Size
        /// </summary>
        long avail_storage_size { get; }

        /// <summary>
        /// PC All Storage Size
        /// </summary>
        long all_storage_size { get; }

        /// <summary>
        /// IPv4 Address
        /// </summary>
        string ipaddress { get; }

        /// <summary>
        /// IPv6 Address
        /// </summary>
        string ipaddress_v6 { get; }
        
        /// <summary>
        /// MAC Address
        /// </summary>
        string macaddress { get; }

        /// <summary>
        /// OS Platform Name such as "WindowsNT"
        /// </summary>
        string os_platform { get; }

        /// <summary>
        /// OS Major Version.N.N.N.N => [n]
        /// </summary>
        string os_major_version { get; }

        /// <summary>
        /// OS Minor Version N.[n].N.N
        /// </summary>
        string os_minor_version { get; }

        /// <summary>
        /// OS Build Version N.N.[n].N
        /// </summary>
        string os_build { get; }

        /// <summary>
        /// OS Revision Version N.N.N.[n](or n.n)
        /// </summary>
        string os_revision { get; }

        /// <summary>
        /// Service pack of the operating system, kept as a string.
        /// </summary>
        string os_servicepack { get; }

        /// <summary>
        /// Revision parts of the operating system, kept as strings like the other version fields.
        /// </summary>
        string os_major_revision { get; }
        string os_minor_revision { get; }
        /// <summary>
        /// OS Langage Name such as "Japanease"
        /// </summary>
        string os_language { get; }

        /// <summary>
        /// CPU Name
        /// </summary>
        string cpu_name { get; }

        /// <summary>
        /// CPU Core Number
        /// </summary>
        int cpu_core_number { get; }

        /// <summary>
        /// CPU Logical Processor Number
        /// </summary>
        int cpu_logical_processor_number { get; }

        /// <summary>
        /// Memory Size(byte)
        /// </summary>
        long memory { get; }

        /// <summary>
        /// PC Name
        /// </summary>
        string computer_name { get; }

        /// <summary>
        /// is 64-bit Operating System or not ("true" or "false")
        /// </summary>
        string is64bitoperatingsystem { get; }

        /// <summary>
        /// User Name
        /// </summary>
        string username { get; }

        /// <summary>
        /// Domain Name
        /// </summary>
        string domainname { get; }

        /// <summary>
        /// One entry per storage device found.
        /// </summary>
        List<StorageInfo> storage { get; }
        /// <summary>
        /// Monitors count
        /// </summary>
        string monitorscount { get; }
        /// <summary>
        /// Device(externalPnpdevicesPnpdevices) details as List
        /// </summary>
        List<string> devicelist { get; }

        /// <summary>
        ///if the dhcp is true and false
        /// </summary>
        string dhcp { get; }

        /// <summary>
        /// Model name of the PC.
        /// </summary>
        string pc_model_name { get; }

        /// <summary>
        /// get  Serial number
        /// </summary>
        string pc_serial_number { get; }
        
        /// <summary>
        /// Get the PCPortal package installed version
        /// </summary>
        string pcportal_version { get; }
        
        /// <summary>
        /// cpu temperature
        /// </summary>
        double cpu_temperature { get; }
        
        /// <summary>
        /// cpu temperature date
        /// </summary>
        DateTime cpu_temperature_date { get; }
        
        /// <summary>
        /// DHCPfrom ip address
        /// </summary>
        bool dhcp_enabled { get; }
        
        /// <summary>
        ///IPv4SubnetMask  
        /// </summary>
        string ipv4_subnet { get; }
        
        /// <summary>
        /// ipV6_prefix_length 
        /// </summary>
        int ipv6_prefix_length { get; }
        
        /// <summary>
        /// Inside Office From IPAdress 
        /// </summary>
        bool? inside_office { get; }
        /// <summary>
        /// CPU name read from a separate source, kept apart from cpu_name.
        /// </summary>
        string reg_cpu_name { get; }
    }
}
