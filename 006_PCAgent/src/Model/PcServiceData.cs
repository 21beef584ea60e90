using System;
using System.Collections.Generic;

namespace PCAgent.Model
{
    /// <summary>
    /// Today's SMART file; the same JSON shape as APIConnector.PcAgentServiceData.
    /// </summary>
    public class PcServiceData
    {
        public string auto_update_options { get; set; } = "0";
        public string no_auto_update { get; set; } = "0";
        public List<HDDSMARTData> smartData { get; set; } = new List<HDDSMARTData>();
        public string auto_admin_logon { get; set; } = "-1";
        public string auto_username_avail { get; set; } = "-1";
        public string auto_password_avail { get; set; } = "-1";
        public string installer_version { get; set; } = "0";
    }

    /// <summary>
    /// Names the smartctl key (attribute name or object item) a property is read from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class HDDSmartDataAttribute : Attribute
    {
        public string AttributeName { get; }

        public HDDSmartDataAttribute(string attributeName)
        {
            AttributeName = attributeName;
        }
    }

    /// <summary>
    /// One disk of the SMART file, as APIConnector.SmartHDDInfo; -1 marks a value not read.
    /// </summary>
    public class HDDSMARTData
    {
        public List<string> drive_letter { get; set; } = new List<string>();
        [HDDSmartData("temperature")]
        public long hdd_temperature { get; set; } = -1;
        [HDDSmartData("Offline_Uncorrectable")]
        public long uncorrectable_sector_count { get; set; } = -1;
        [HDDSmartData("power_on_time")]
        public long power_on_hours { get; set; } = -1;
        [HDDSmartData("Raw_Read_Error_Rate")]
        public long read_error_rate { get; set; } = -1;
        [HDDSmartData("Reported_Uncorrect")]
        public long reported_uncorrectable_errors { get; set; } = -1;
        [HDDSmartData("Seek_Error_Rate")]
        public long seek_error_rate { get; set; } = -1;
        [HDDSmartData("Reallocated_Sector_Ct")]
        public long reallocated_sectors_count { get; set; } = -1;
        [HDDSmartData("Current_Pending_Sector")]
        public long current_pending_sector_count { get; set; } = -1;
        [HDDSmartData("model_name")]
        public string device_name { get; set; } = "";
        public string device_id { get; set; } = "";
    }

    /// <summary>
    /// smartctl --scan -j
    /// </summary>
    public class SDeviceInfoList
    {
        public List<SDeviceInfo> devices { get; set; } = new List<SDeviceInfo>();
    }

    public class SDeviceInfo
    {
        public string name { get; set; }
    }

    /// <summary>
    /// smartctl -i -A -j: ConvertSmartctlHddData reads the string items, the attribute table, the
    /// NVMe health log and the object items (temperature, power_on_time) by their type.
    /// </summary>
    public class SSmartHddInfoList
    {
        public string model_name { get; set; }
        public string serial_number { get; set; }
        public SATASSmartAttributes ata_smart_attributes { get; set; }
        public SNVMeSmartHealthLog nvme_smart_health_information_log { get; set; }
        public object temperature { get; set; }
        public object power_on_time { get; set; }
    }

    public class SATASSmartAttributes
    {
        public List<STable> table { get; set; } = new List<STable>();
    }

    public class STable
    {
        public string name { get; set; }
        public object raw { get; set; }
    }

    public class SNVMeSmartHealthLog
    {
        public long temperature { get; set; }
        public long power_on_hours { get; set; }
    }
}
