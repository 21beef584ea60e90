/*
 * Defines the shared data shapes for the connector. PostModel carries a status code and message,
 * and DisplayPostmodel adds the logged time of the display batch it answers. UserLogInfo,
 * PCModelItems and the nested storage, security and SMART classes describe PC operations and
 * status. EndPointData builds the HTTPS request address and decrypts its stored API key each time
 * it is read. Many fields start at -1, "0" or empty, so a partly filled object holds values rather
 * than nulls.
 */
using System;
using System.Collections.Generic;

namespace APIConnector
{
    public class PostModel
    {
        /// <summary>
        /// Starts at -1 so an instance made with the parameterless constructor carries no valid
        /// HTTP status until one is assigned.
        /// </summary>
        public int StatusCode { get; set; } = -1;
        public string Message { get; set; }
        /// <summary>
        /// status code with message
        /// </summary>
        /// <param name="status_code"></param>
        /// <param name="msg"></param>
        public PostModel(int status_code, string msg)
        {
            StatusCode = status_code;
            Message = msg;
        }
        public PostModel()
        {
        }
    }

    public class PostMessageUpdated
    {
        public DateTime LoggedTime { get; set; }
    }
    public class DisplayMessageUpdated : PostMessageUpdated
    {
        /// <summary>
        /// Both this and index start at -1, so a status or index that was never assigned can be
        /// told apart from a real status code or a zero index.
        /// </summary>
        public int StatusCode { get; set; } = -1;

        public int index { get; set; } = -1;
    }
    public class OperationalPostMessage : PostMessageUpdated
    {

        public string EventType { get; set; }

        public string Status { get; set; }
    }
    public class UserLogInfo
    {
        public string tenant_id { get; set; } = string.Empty;
        public string user_id { get; set; } = string.Empty;

        public string user_name { get; set; }

        public string system_name { get; set; }
        /// <summary>
        /// Tag that sets this payload apart from "pcstatus" and the others; the copy constructor
        /// below does not copy it, so every copy starts with this default.
        /// </summary>
        public string operationType { get; set; } = "pcoperation";
        public string operation_type { get; set; }
        public DateTime operation_time { get; set; }
        public string version { get; set; } = "0.0.0.0";
        public UserLogInfo()
        { }
        /// <summary>
        /// Copies every field except operationType from the source; a null source throws
        /// NullReferenceException on the first read.
        /// </summary>
        public UserLogInfo(UserLogInfo userLogInfo)
        {
            tenant_id = userLogInfo.tenant_id;
            version = userLogInfo.version;
            user_id = userLogInfo.user_id;
            user_name = userLogInfo.user_name;
            system_name = userLogInfo.system_name;
            operation_type = userLogInfo.operation_type;
            operation_time = userLogInfo.operation_time;
        }
        /// <summary>
        /// Appends the current local date and time to system_name, not operation_time, with no zero
        /// padding; for example, system_name "PC01" on day 5 of month 3 at 9:07:03 gives
        /// "PC015:3:&lt;year&gt;-9:7:3".
        /// </summary>
        public override string ToString()
        {
            return $"{system_name}{DateTime.Now.Day}:{DateTime.Now.Month}:{DateTime.Now.Year}-{DateTime.Now.Hour}:{DateTime.Now.Minute}:{DateTime.Now.Second}";
        }
    }
    /// <summary>
    /// Model class PCModelItems
    /// </summary>
    public class PCModelItems
    {
        public string tenant_id { get; set; }
        public string user_id { get; set; }
        public DateTime log_time { get; set; }
        public string hardware_type { get; set; }
        public List<ApplicationNameInfo> applications { get; set; }
        public long avail_storage_size { get; set; }
        public long all_storage_size { get; set; }
        public string ipaddress { get; set; }
        public string ipaddress_v6 { get; set; }
        public string macaddress { get; set; }
        public string os_platform { get; set; }
        public string os_major_version { get; set; }
        public string os_minor_version { get; set; }
        public string os_build { get; set; }
        public string os_revision { get; set; }
        public string os_servicepack { get; set; }
        public string os_major_revision { get; set; }
        public string os_minor_revision { get; set; }
        public string os_language { get; set; }
        public string cpu_name { get; set; }
        public int cpu_core_number { get; set; }
        public int cpu_logical_processor_number { get; set; }
        public long memory { get; set; }
        public string computer_name { get; set; }
        /// <summary>
        /// Like several fields below, this starts at "0", "-1" or empty instead of null, so a
        /// partly gathered status record still holds a value here.
        /// </summary>
        public string os_release_id { get; set; } = "0";
        public string pcagent_version { get; set; }
        public string pcagent_license { get; set; } = "pcagent license info";
        public string pcportal_version { get; set; } = "0";
        /// <summary>
        /// Nullable, so it stays null unless set, whereas is_firewall_on defaults to false.
        /// </summary>
        public bool? inside_office { get; set; }
        public bool is_firewall_on { get; set; }
        public DateTime last_search_update { get; set; }
        public DateTime last_install_update { get; set; }
        public string pc_vendor_name { get; set; }
        public string operationType { get; set; } = "pcstatus";
        public DateTime cpu_temperature_date { get; set; }
        /// <summary>
        /// These four lists each start with one default-built entry, so code that fills them must
        /// replace or clear them, not only append, or the default entry stays at the front.
        /// </summary>
        public List<StorageInfo> storage { get; set; } = new List<StorageInfo> { new StorageInfo() };
        public List<SecurityInfo> anti_virus_software { get; set; } = new List<SecurityInfo> { new SecurityInfo() };
        public List<SecurityInfo> firewall_software { get; set; } = new List<SecurityInfo> { new SecurityInfo() };
        public List<SmartHDDInfo> smart_info { get; set; } = new List<SmartHDDInfo> { new SmartHDDInfo() };
        public string auto_update_options { get; set; } = "0";
        public string no_auto_update { get; set; } = "0";
        public string dhcp { get; set; } = string.Empty;
        public bool dhcp_enabled { get; set; } = false;
        public string pc_model_name { get; set; } = string.Empty;
        public string pc_serial_number { get; set; } = string.Empty;
        public string auto_admin_logon { get; set; } = "-1";
        public string auto_username_avail { get; set; } = "-1";
        public string auto_password_avail{ get; set; } = "-1";
        public string installer_version { get; set; } = "0";
        /// <summary>
        /// Starts at -1 rather than 0, the same convention used by ipv6_prefix_length and the SMART
        /// counters.
        /// </summary>
        public double cpu_temperature { get; set; } = -1;
        public string ipv4_subnet { get; set; } = string.Empty;
        public int  ipv6_prefix_length { get; set; } = -1;
    }
    public class SmartHDDInfo
    {
        /// <summary>
        /// drive_letter starts as an empty list and each counter starts at -1, so an attribute that
        /// was never read differs from a reading of zero.
        /// </summary>
        public List<string> drive_letter { get; set; }= new List<string>() ;
        public long hdd_temperature { get; set; }= -1;
        public long uncorrectable_sector_count { get; set; }= -1;
        public long power_on_hours { get; set; }= -1;
        public long read_error_rate { get; set; }= -1;
        public long reported_uncorrectable_errors { get; set; }= -1;
        public long seek_error_rate { get; set; }= -1;
        public long reallocated_sectors_count { get; set; }= -1;
        public long current_pending_sector_count { get; set; }= -1;
        public string device_name { get; set; } = "";
		public string device_id { get; set; } = "";
       
	}

    public class StorageInfo
    {
        public string name { get; set; } = "";
        public long avail_storage_size { get; set; }
        public long all_storage_size { get; set; }
	}
    public class SecurityInfo
    {
        public string name { get; set; }
        public bool enabled { get; set; }
    }
    public  class EndPointData
    {
        /// <summary>
        /// The setter stores the string as given; the getter Base64-decodes it and decrypts it with
        /// this instance's Key and IV through HttpClientUtility on every read, so the value given
        /// to the setter must be Base64 ciphertext, or Convert.FromBase64String throws
        /// FormatException.
        /// </summary>
        public string ApiKey { get
            {
                return HttpClientUtility.DecryptStringFromBytes_Aes(Convert.FromBase64String(apiKey), Key, IV);
            }
            set 
            {
                apiKey = value;
            }
        }
        /// <summary>
        /// Holds the encoded ciphertext as set, never the plain key.
        /// </summary>
        private string apiKey = string.Empty;
       
        public string ScheduleTime { get; set; } = string.Empty;

        /// <summary>
        /// A 32-byte key and a 16-byte IV match the AES-256 key length and the AES block size that
        /// the getter's decryption needs.
        /// </summary>
        private  byte[] Key = new byte[32];
        private  byte[] IV = new byte[16];
        public string EndPoint { get; set; }
        public string ServiceName { get; set; }
        public string RestAPI { get; set; }
        public string PC_Agent_Service_ScheduleTime { get; set; } = string.Empty;
        /// <summary>
        /// Link infrastructure request uri
        /// </summary>
        /// <returns></returns>
        public string GetRequestUri()
        {
            return $"https://{EndPoint}/{ServiceName}/{RestAPI}";
        }
    }
    public class AppConfigurationData
    {
        public EndPointData PCEndPoint { get; set; }
    }

    public class BaseData
    {
        string Id = string.Empty;
    }

    public class IDData:BaseData
    {
        public string tenant_id { get; set; } = string.Empty;

        public string user_id { get; set; } = string.Empty;
    }
    public class PCLogStatus:BaseData
    {
        public DateTime Logged_Time { get; set; }
    }
   
    public class HDDAttributeData
    {
        public string
               AttributeType { get; set; }
        public int
                Value { get; set; }
    }

    public class ApplicationNameInfo
    {
        public string name { get; set; }
    }

	/// <summary>
	/// Its defaults mirror the matching PCModelItems fields, so copying values across changes
	/// nothing when the source is unset.
	/// </summary>
	public class PcAgentServiceData
	{
        public string auto_update_options { get; set; } = "0";
        public string no_auto_update { get; set; } = "0";
		/// <summary>
		/// Starts empty, unlike PCModelItems.smart_info, which starts with one default entry.
		/// </summary>
		public List< SmartHDDInfo> smartData { get; set; }=new List<SmartHDDInfo>();

		public string auto_admin_logon { get; set; } = "-1";
		public string auto_username_avail { get; set; } = "-1";
		public string auto_password_avail { get; set; } = "-1";
		public string installer_version { get; set; } = "0";
	}

    public class PcPortalData
    {
        public string version { get; set; } = "0";
    }

    public class DisplayPostmodel: PostModel
    {
        public DateTime loggedTime { get; set; }
        /// <summary>
        /// Leaves StatusCode at the base default of -1 and loggedTime at DateTime.MinValue.
        /// </summary>
        public DisplayPostmodel()
        { }
        /// <summary>
        /// Takes the status and message from an existing PostModel and adds the logged time; a null
        /// postmdl throws NullReferenceException while the base arguments are evaluated.
        /// </summary>
        public DisplayPostmodel(PostModel postmdl,DateTime lgdTime):base(postmdl.StatusCode,postmdl.Message)
        { loggedTime = lgdTime; }

        public DisplayPostmodel(int status_code, string msg, DateTime lgdTime) : base(status_code, msg)
        { loggedTime = lgdTime; }
    }
    public class DeviceList
    {
        public List<Device> device_list { get; set; }
    }

    public class Device
    {
        /// <summary>
        /// Text fields start empty, but device_info stays null until assigned.
        /// </summary>
        public string device_id { get; set; } = string.Empty;
        public string title { get; set; } = string.Empty;
        public DeviceInfo device_info { get; set; }
    }
    public class DeviceInfo
    {
        public string type { get; set; } = string.Empty;
        public string ip { get; set; } = string.Empty;
        public string status { get; set; } = string.Empty;
        public string vmip { get; set; } = string.Empty;
        public string location { get; set; } = string.Empty;
        public string modelname { get; set; } = string.Empty;
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
        public string sn { get; set; } = string.Empty;
    }

    public class LstOfOSInfo
    {
        /// <summary>
        /// The arrays here and in OSInfo stay null until assigned, so readers must check for null
        /// before looping.
        /// </summary>
        public OSInfo[] os_Info { get; set; }
    }
    public class VersionInfo
    {
        public int Ver { get; set; }
        /// <summary>
        /// Leaves Ver at 0; the other constructor sets it directly.
        /// </summary>
        public VersionInfo()
        { }
        public VersionInfo(int version)
        {
            Ver = version;
        }
    }
    public class OSInfo
    {
        public string os_name { get; set; } = string.Empty;
        public VersionInfo[] os_minor_version { get; set; }
        public VersionInfo[] os_major_version { get; set; }
        public VersionInfo[] os_build { get; set; }
    }

}
