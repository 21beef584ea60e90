/*
 * Collects disk health figures through WMI, merges them into a saved record and rewrites that
 * record as a JSON file. LogHddInformation first builds a list of drive IDs that are missing from
 * the file or still hold the -1 placeholder. GetSAttributeData then reads only those drives: NVMe
 * drives not reported healthy go through a separate SSD reader, and the rest through ATAPI SMART
 * data decoded by SmartData. IdentifyManager supplies each drive's NVMe and manufacturer flags,
 * which choose the temperature attribute. New readings fill only fields that are still -1, so
 * earlier readings are kept and gaps are tried again on the next run.
 */
using APIConnector;
using Microsoft.Win32;
using PCAgent.Interfaces;
using PCAgent.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;

namespace PCAgent
{
    /// <summary>
    /// This class holds the type information of a device
    /// </summary>
    public class DeviceInfo
    {
        public bool IsNVMeDevice { get; set; }
        public bool IsINTELManufacturer { get; set; }
        /// <summary>
        /// Starts at -1, the same placeholder the controller uses for a value that could not be
        /// read.
        /// </summary>
        public long Power_on_Hours { get; set; } = -1;
    }
    /// <summary>
    /// Identify the types of device. SATA or NVMe
    /// </summary>
    public class IdentifyManager
    {
        Dictionary<string, long> powerValues;
        /// <summary>
        /// Keyed by the trimmed, lower-cased PNPDeviceID of each Win32_DiskDrive; the value is true
        /// when the ID or the model contains nvme.
        /// </summary>
        Dictionary<string, bool> nvmeData;
        public IdentifyManager()
        {
            powerValues = new Dictionary<string, long>();
            nvmeData = new Dictionary<string, bool>();
            // The WMI scan runs once per instance, so each new IdentifyManager reflects the drives
            // attached when it was built.
            IdentifyDeviceNVMe();
        }

        /// <summary>
        ///  Identify the type of device whether it is SATA/NVMe by PNPDeviceId or Model
        /// </summary>
        private void IdentifyDeviceNVMe()
        {
            // Any failure, including a duplicate ID making Add throw, ends the scan silently and
            // keeps only the drives added so far; lookups for the others then throw in
            // GetDeviceInfo.
            try
            {
                var sysQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject drive in sysQuery.Get())
                {
                    string devicename = drive["PNPDeviceID"].ToString().Trim().ToLower();
                    string modelName = drive["Model"].ToString().Trim().ToLower();
                    // Every drive is first recorded as non-NVMe, then flipped to true when its
                    // lowered ID or model text contains nvme.
                    nvmeData.Add(devicename, false);
                    if (devicename.Contains("nvme") || modelName.Contains("nvme"))
                    {
                        nvmeData[devicename] = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Identify the device is manufuctued by INTEL
        /// </summary>
        /// <param name="devicename"></param>
        /// <returns></returns>
        private bool IsINTELManufactured(string devicename)
        {
            bool isIntelManufacturer = false;
            var sysQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            foreach (var item in sysQuery.Get())
            {
                // Looks for the first drive whose Model equals the given text exactly, then checks
                // that model for the upper-case substring INTEL; no matching drive leaves the
                // result false.
                if (item.Properties["Model"].Value.Equals(devicename))
                {
                    isIntelManufacturer = item.Properties["Model"].Value.ToString().Contains("INTEL");
                    break;
                }
            }
            return isIntelManufacturer;
        }

        /// <summary>
        /// Get Device Type whether it is sata or NVMe
        /// </summary>
        /// <param name="devicename"></param>
        /// <param name="modelName"></param>
        /// <returns></returns>
        public DeviceInfo GetDeviceInfo(string devicename, string modelName)
        {
            // The key must be the lower-cased PNP device ID used by IdentifyDeviceNVMe. An unknown
            // key throws KeyNotFoundException, which the temperature reader catches and turns into
            // -1.
            var deviceInfoObject = new DeviceInfo()
            {
                IsNVMeDevice = nvmeData[devicename],
                IsINTELManufacturer = IsINTELManufactured(modelName)
            };
            return deviceInfoObject;
        }

        public DeviceInfo GetDeviceInfo(string devicename)
        {
            // Same lookup without the second WMI query; the manufacturer flag here is always
            // false.
            var deviceInfoObject = new DeviceInfo()
            {
                IsNVMeDevice = nvmeData[devicename],
                IsINTELManufacturer = false
            };
            return deviceInfoObject;
        }
    }

    /// <summary>
    /// This class parses the HDD SMART attribute data
    /// </summary>
    public class SmartData
    {
        /// <summary>
        /// Holds at most one entry per attribute type; a later record with the same type replaces
        /// an earlier one.
        /// </summary>
        private readonly Dictionary<SmartAttributeType, SmartAttribute> attributes;

        private readonly ushort structureVersion;

        /// <summary>
        /// Expects the VendorSpecific blob: two version bytes followed by 12-byte attribute
        /// records, each marshalled into a SmartAttribute.
        /// </summary>
        public SmartData(byte[] arrVendorSpecific)
        {
            attributes = new Dictionary<SmartAttributeType, SmartAttribute>();
            // Records start after the two version bytes, so offsets run 2, 14, 26 and so on;
            // FromBytes advances offset by 12 on each pass, and the loop relies on that to end.
            int offset = 2;
            while (offset < arrVendorSpecific.Length)
            {
                var attr = FromBytes<SmartAttribute>(arrVendorSpecific, ref offset, 12);
                // Entries of type 0, FreeFallProtection or 255 are dropped, so they never reach
                // the JSON output.
                if (attr.AttributeType != 0
                    && attr.AttributeType != SmartAttributeType.FreeFallProtection
                    && attr.AttributeType != (SmartAttributeType)255)
                {
                    attributes[attr.AttributeType] = attr;
                }
            }
            // The version is read big-endian: bytes 0x00 and 0x10 give 0*256+16 = 16.
            structureVersion = (ushort)(arrVendorSpecific[0] * 256 + arrVendorSpecific[1]);
        }

        public ushort StructureVersion
        {
            get
            {
                return structureVersion;
            }
        }

        public SmartAttribute this[SmartAttributeType v]
        {
            get
            {
                // Throws KeyNotFoundException for a type that was not kept; the controller
                // searches Attributes instead, which does not throw.
                return attributes[v];
            }
        }

        public IEnumerable<SmartAttribute> Attributes
        {
            get
            {
                return attributes.Values;
            }
        }

        /// <summary>
        ///     This function create an IntPtr, use Marshal.Copy to
        ///     copy the unmanaged data to the pointer, then use
        ///     Marshal.PtrToStructure.
        /// </summary>
        /// <typeparam name="T">The target type</typeparam>
        /// <param name="bytearray">the data</param>
        /// <param name="offset">Start of the bytes</param>
        /// <param name="count">Bytes to include</param>
        /// <returns></returns>
        private static T FromBytes<T>(byte[] bytearray, ref int offset, int count)
        {
            // Starting from IntPtr.Zero lets the finally block skip freeing when AllocHGlobal
            // itself failed.
            var ptr = IntPtr.Zero;
            try
            {
                ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(count);
                System.Runtime.InteropServices.Marshal.Copy(bytearray, offset, ptr, count);
                offset += count;
                // PtrToStructure builds a managed value from the unmanaged copy, so the buffer can
                // be freed as soon as it returns.
                return (T)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            }
        }
    }

    /// <summary>
    /// This class is used to log the HDD SMART Information
    /// </summary>
    class PCHddClientController : HddReaderBaseClass, IDisposable
    {
        /// <summary>
        /// -1 is the placeholder for a reading that could not be taken;
        /// IsAllDeviceInformationExists and CompareHddValues both look for it to decide what to
        /// read again and what to overwrite.
        /// </summary>
        private const int defaulthddValue = -1;
        /// <summary>
        /// Loaded from the JSON file by IsAllDeviceInformationExists when the file exists,
        /// otherwise created by GetAgentServiceData; the merged result is what gets written back.
        /// </summary>
        PcServiceData pcServiceData;
        /// <summary>
        /// DeviceIDs of drives that still need reading. IsAllDeviceInformationExists rebuilds it,
        /// and GetSAttributeData skips every drive not listed.
        /// </summary>
        List<string> invalidDevicelist = new List<string>();
        public event ClientProcessCompletedDelegate clientProcessCompletedEvent;
        public delegate void ClientProcessCompletedDelegate(PCHddClientController pcHddClientController);

        public PCHddClientController() { }

        /// <summary>
        /// Order matters: GetAgentServiceData makes sure pcServiceData exists before
        /// GetHDDSMARTInformation merges into it, and the file is overwritten only after the merge,
        /// so a failure before the write leaves the previous file as it was.
        /// </summary>
        public void PostPCHddInformation()
        {
            try
            {
                GetAgentServiceData();
                GetHDDSMARTInformation();
                string jsonData = NuGetJsonConverter.SerializeStatusJson(pcServiceData);
                using (Logger logger = new Logger(Path.Combine(HttpClientUtility.GetCommonLocationPath(), Utility.GetSmartHDDJsonFilename())))
                {
                    logger.OverWrite(jsonData);
                }
            }
            catch (Exception)
            {
            }
            finally
            {

                StopProcess();
            }
        }

        //This method will identify all the attribute data for connected HDD and logs the data in JSON format.
        public List<object> GetSAttributeData()
        {
            // Each entry is a Dictionary<string, object> keyed by lower-case names such as
            // devicename, deviceid and temperature; GetHDDSMARTInformation later maps these onto
            // HDDSMARTData properties.
            List<object> lstModelAttrDataHDD = new List<object>();
            // The folder is created up front so the JSON write at the end has a directory to go
            // to.
            if (!Directory.Exists(HttpClientUtility.GetCommonLocationPath()))
            {
                Directory.CreateDirectory(HttpClientUtility.GetCommonLocationPath());
            }
            try
            {
                //Identify the type of device SATA/NVMe
                var identifyManager = new IdentifyManager();

                Dictionary<string, object> lstattributeData = new Dictionary<string, object>();
                Dictionary<string, ManagementObject> dictDriveInfo = new Dictionary<string, ManagementObject>();
                var diskQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                //Scanning all the device in the system based on the invalid list
                foreach (ManagementObject drive in diskQuery.Get())
                {
                    // Only drives flagged by IsAllDeviceInformationExists are read; every other
                    // drive is left out of this run's results.
                    if (invalidDevicelist.Contains(drive["DeviceId"].ToString().Trim()))
                    {
                        // Models whose lowered text contains both microsoft and storage get an
                        // entry of -1 values without any SMART read.
                        if ((drive["Model"].ToString().Trim()).ToLower().Contains("microsoft") && (drive["Model"].ToString().Trim()).ToLower().Contains("storage"))
                        {
                            lstModelAttrDataHDD.Add(GetHddDefaultValues(drive));
                            continue;
                        }
                        // IdentifyManager is keyed by the lower-cased PNPDeviceID, so the same
                        // trimming and lowering are applied here.
                        var deviceInfo = identifyManager.GetDeviceInfo(drive["PNPDeviceID"].ToString().Trim().ToLower(), drive["Model"].ToString().Trim());

                        // IsDriveHealthy returns false when WMI has no failure-predict record for
                        // the drive, as well as when failure is predicted. So an NVMe drive with
                        // no such record takes this path and is read by the SSD reader instead of
                        // through ATAPI SMART.
                        if (!IsDriveHealthy(drive["PNPDeviceID"].ToString().Trim().ToLower()) && deviceInfo.IsNVMeDevice)
                        {
                            //Logic change for NVMe
                            PCAgent.ACSandNVMeApplication.SsdSmartHddReader nvmeReader = new PCAgent.ACSandNVMeApplication.SsdSmartHddReader();
                            // A failed read adds nothing, so the drive stays missing and is read
                            // again on the next run.
                            lstattributeData = new Dictionary<string, object>();
                            if (nvmeReader.ReadSmartData(drive["DeviceID"].ToString().Trim()))
                            {
                                // Only temperature and power-on hours are taken from this reader,
                                // next to the model and device ID.
                                lstattributeData.Add("devicename", drive["Model"].ToString().Trim());
                                lstattributeData.Add("deviceid", drive["DeviceID"].ToString().Trim());
                                SetHddValues(lstattributeData, "temperature", nvmeReader.Temperature);
                                SetHddValues(lstattributeData, "poweronhourspoh", nvmeReader.PowerOnHours);
                                lstModelAttrDataHDD.Add(lstattributeData);
                            }
                            continue;
                        }
                        {
                            // Drives not handled above are queued by lower-cased PNP ID, to be
                            // matched against the ATAPI SMART instances below.
                            dictDriveInfo.Add(drive["PNPDeviceID"].ToString().Trim().ToLower(), drive);
                        }
                    }
                }
                // WMI can return SMART data for drives that were not queued above; the key check
                // skips those.
                var searcher = new ManagementObjectSearcher("root\\WMI", "SELECT * FROM MSStorageDriver_ATAPISmartData");
                //Reading the SMART attribute data for the devices collected above
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    try
                    {
                        string strdeviceName = queryObj["InstanceName"].ToString().Trim();
                        // The instance name is the PNP device ID plus a trailing _suffix. Cutting
                        // at the last underscore and lowering gives the dictDriveInfo key, e.g.
                        // ABC\DEF_0 becomes abc\def. A name without an underscore makes Substring
                        // throw, and that instance is skipped.
                        string driveKey = strdeviceName.Trim().Substring(0, strdeviceName.Trim().LastIndexOf("_")).ToLower();
                        if (!dictDriveInfo.Keys.Contains(driveKey))
                            continue;
                        string modelName = dictDriveInfo[driveKey]["Model"].ToString().Trim();
                        lstattributeData = new Dictionary<string, object>();
                        lstattributeData.Add("devicename", dictDriveInfo[driveKey]["Model"].ToString().Trim());
                        lstattributeData.Add("deviceid", dictDriveInfo[driveKey]["DeviceID"].ToString().Trim());
                        // Each kept attribute is then added under its lowered enum name, with its
                        // Value.
                        SmartData smartData = new SmartData((byte[])queryObj.GetPropertyValue("VendorSpecific"));
                        foreach (var smartAttribute in smartData.Attributes)
                        {
                            lstattributeData.Add(smartAttribute.AttributeType.ToString().ToLower(), smartAttribute.Value);
                        }
                        // These helpers write through SetHddValues, which replaces any same-named
                        // key added by the loop above, so the derived values win. Each helper
                        // records -1 when its attribute is missing or cannot be read.
                        GetDeviceHDDTemperature(lstattributeData, smartData, driveKey, modelName);
                        GetDeviceHDDReadErrorRate(lstattributeData, smartData);
                        GetDeviceHDDSeekErrorRate(lstattributeData, smartData);
                        GetDeviceHDDPowerOnHours(lstattributeData, smartData, driveKey);
                        lstModelAttrDataHDD.Add(lstattributeData);
                    }
                    catch (Exception)
                    {
                        // A failure on one drive drops only that drive; the loop goes on with the
                        // next instance.
                        continue;
                    }
                }
            }
            catch (ManagementException)
            {

            }
            // After a WMI failure, the entries collected before it are still returned.
            return lstModelAttrDataHDD;
        }
        private void StopProcess()
        {
        }

        private void LogErrorMessage(string errorMessage)
        {
            StopProcess();
        }
        private void LogPostCompletedMessage()
        {
            StopProcess();
        }

        /// <summary>
        /// Read the hdd information from the device and merges it into the service data
        /// </summary>
        private void GetHDDSMARTInformation()
        {
            // Each dictionary is copied into a fresh HDDSMARTData by reflection, then merged into
            // pcServiceData.
            foreach (var item in GetSAttributeData())
            {
                Dictionary<string, object> dictAttribute = item as Dictionary<string, object>;
                HDDSMARTData hDDSMARTData = new HDDSMARTData();
                foreach (var val in hDDSMARTData.GetType().GetProperties())
                {
                    // Property names become dictionary keys. Names containing hdd lose the hdd_
                    // prefix, others lose every underscore (device_id becomes deviceid), and
                    // poweronhours gets poh appended to match the poweronhourspoh key the readers
                    // write.
                    string hddkeyName = "";
                    if (val.Name.Contains("hdd"))
                    {
                        hddkeyName = val.Name.Replace("hdd_", "");
                    }
                    else
                    {
                        hddkeyName = val.Name.Replace("_", "");
                        if (hddkeyName.Equals("poweronhours"))
                        {
                            hddkeyName = hddkeyName + "poh";
                        }
                    }
                    // A property with no matching key keeps the default from HDDSMARTData.
                    if (dictAttribute.Keys.Contains(hddkeyName))
                    {
                        val.SetValue(hDDSMARTData, dictAttribute[hddkeyName]);
                    }
                }
                CompareHddValues(hDDSMARTData);
            }
        }

        private void GetDeviceHDDTemperature(Dictionary<string, object> lstattributeData, SmartData smartData, string deviceName, string modelName)
        {
            // deviceName is the lowered PNP key, so IdentifyManager can look it up; a fresh
            // IdentifyManager repeats the WMI drive scan for every drive.
            var identifyManager = new IdentifyManager();
            var deviceInfo = identifyManager.GetDeviceInfo(deviceName, modelName);
            long hddValue = defaulthddValue;
            try
            {
                // Each list gives hex attribute IDs to try in order, and the first one present
                // decides the temperature: NVMe tries 02 first, Intel SATA tries be first, and all
                // other drives try c2 first.
                if (deviceInfo.IsNVMeDevice)
                {
                    //Special Case for NVMe
                    hddValue = GetTemperature(smartData, new List<string> { "02", "be", "c2" });
                }
                else if (deviceInfo.IsNVMeDevice == false && deviceInfo.IsINTELManufacturer == true)
                {
                    //Special Case for INTEL SATA
                    hddValue = GetTemperature(smartData, new List<string> { "be", "c2", "02" });
                }
                else
                {
                    hddValue = GetTemperature(smartData, new List<string> { "c2", "be", "02" });
                }
                SetHddValues(lstattributeData, "temperature", hddValue);
            }
            catch (Exception)
            {
                SetHddValues(lstattributeData, "temperature", defaulthddValue);
            }
        }
        private void GetDeviceHDDReadErrorRate(Dictionary<string, object> lstattributeData, SmartData smartData)
        {
            long hddValue = defaulthddValue;

            try
            {
                // Find yields default(SmartAttribute) when no attribute's hex type text contains
                // 01; the match is a substring test, not equality.
                SmartAttribute indexValue = smartData.Attributes.ToList().Find(attr => attr.AttributeType.ToString("X").ToLower().Contains("01"));
                if (!indexValue.Equals(default(SmartAttribute)))
                {
                    if (indexValue.VendorData != null)
                    {
                        // The first four VendorData bytes are read as an Int32 in machine byte
                        // order, e.g. 10 27 00 00 gives 10000 on little-endian Windows.
                        hddValue = Convert.ToInt64(BitConverter.ToInt32(indexValue.VendorData, 0));
                    }
                }
                SetHddValues(lstattributeData, "readerrorrate", hddValue);
            }
            catch (Exception)
            {
                SetHddValues(lstattributeData, "readerrorrate", defaulthddValue);
            }
        }

        private void GetDeviceHDDSeekErrorRate(Dictionary<string, object> lstattributeData, SmartData smartData)
        {
            long hddValue = defaulthddValue;
            try
            {
                // Same scheme as the read error rate, searching for hex text containing 07.
                SmartAttribute indexValue = smartData.Attributes.ToList().Find(attr => attr.AttributeType.ToString("X").ToLower().Contains("07"));
                if (!indexValue.Equals(default(SmartAttribute)))
                {
                    if (indexValue.VendorData != null)
                    {
                        hddValue = Convert.ToInt64(BitConverter.ToInt32(indexValue.VendorData, 0));
                    }
                }
                SetHddValues(lstattributeData, "seekerrorrate", hddValue);
            }
            catch (Exception)
            {
                SetHddValues(lstattributeData, "seekerrorrate", defaulthddValue);
            }
        }

        private void GetDeviceHDDPowerOnHours(Dictionary<string, object> lstattributeData, SmartData smartData, string deviceName)
        {
            long hddValue = defaulthddValue;
            try
            {
                // Same scheme, searching for 09. The result is stored under poweronhourspoh, the
                // key GetHDDSMARTInformation maps to the power-on-hours property.
                SmartAttribute indexValue = smartData.Attributes.ToList().Find(attr => attr.AttributeType.ToString("X").ToLower().Contains("09"));
                if (!indexValue.Equals(default(SmartAttribute)))
                {
                    if (indexValue.VendorData != null)
                    {
                        hddValue = Convert.ToInt64(BitConverter.ToInt32(indexValue.VendorData, 0));
                    }
                }
                SetHddValues(lstattributeData, "poweronhourspoh", hddValue);
            }
            catch (Exception)
            {
                SetHddValues(lstattributeData, "poweronhourspoh", defaulthddValue);
            }
        }

        private void SetHddValues(Dictionary<string, object> lstattributeData, string hddKeyName, long hddValue)
        {
            try
            {
                // The indexer adds a missing key or replaces an existing one, so callers can write
                // whether or not the attribute loop already added the key.
                lstattributeData[hddKeyName] = hddValue;
            }
            catch (Exception)
            {
                lstattributeData.Add(hddKeyName, hddValue);
            }
        }

        /// <summary>
        /// Tries each hex ID in order and stops at the first attribute found, even one with null
        /// VendorData, which leaves -1. Only the first VendorData byte is used, e.g. 0x26 gives 38.
        /// </summary>
        public long GetTemperature(SmartData smrtData, List<string> ids)
        {
            long hddValue = defaulthddValue;
            try
            {
                foreach (string hddId in ids)
                {
                    var indexValue = smrtData.Attributes.ToList().Find(attr => attr.AttributeType.ToString("X").ToLower().Contains(hddId));
                    if (!indexValue.Equals(default(SmartAttribute)))
                    {
                        if (indexValue.VendorData != null)
                        {
                            hddValue = Convert.ToInt64(indexValue.VendorData[0]);
                        }
                        break;
                    }

                }
                return hddValue;
            }
            catch (Exception)
            {
                return hddValue;
            }
        }

        //This method will identify the current agent version and no auto update flag in Windows update setting
        private void GetAgentServiceData()
        {
            // Runs only when IsAllDeviceInformationExists did not load pcServiceData from the
            // file, so registry values saved on an earlier run are kept as they were.
            if (pcServiceData == null)
            {
                pcServiceData = new PcServiceData();
                using (PCAgentIDService agentregistry = new PCAgentIDService(Registry.LocalMachine, HttpClientUtility.GetWindowsUpdateLocationPath()))
                {
                    string autoupdateoptions = agentregistry.GetValue("AUOptions").ToString();
                    string noautoupdate = agentregistry.GetValue("NoAutoUpdate").ToString();
                    // An empty registry value keeps the default from PcServiceData.
                    pcServiceData.auto_update_options = string.IsNullOrEmpty(autoupdateoptions) ? pcServiceData.auto_update_options : autoupdateoptions;
                    pcServiceData.no_auto_update = string.IsNullOrEmpty(noautoupdate) ? pcServiceData.no_auto_update : noautoupdate;
                }

                using (PCAgentIDService agentRegistryOpenService = new PCAgentIDService(RegistryHive.LocalMachine, HttpClientUtility.GetAutoLogonRegPath()))
                {
                    try
                    {
                        // The three auto-logon checks record only presence: "1" for a set value,
                        // "0" for an empty one (or "0" for AutoAdminLogon), and "-2" when reading
                        // fails. The text of DefaultUserName and DefaultPassword is never stored,
                        // and a missing value leaves the default.
                        if (agentRegistryOpenService.IsKeyExists("AutoAdminLogon"))
                        {
                            string fileData = agentRegistryOpenService.GetValue("AutoAdminLogon").ToString();
                            pcServiceData.auto_admin_logon = (string.IsNullOrEmpty(fileData) || fileData.Equals("0")) ? "0" : "1";
                        }
                    }
                    catch
                    {
                        pcServiceData.auto_admin_logon = "-2";
                    }
                    try
                    {
                        if (agentRegistryOpenService.IsKeyExists("DefaultUserName"))
                        {
                            string fileData = agentRegistryOpenService.GetValue("DefaultUserName").ToString();
                            pcServiceData.auto_username_avail = (string.IsNullOrEmpty(fileData)) ? "0" : "1";
                        }
                    }
                    catch
                    {
                        pcServiceData.auto_username_avail = "-2";
                    }
                    try
                    {
                        if (agentRegistryOpenService.IsKeyExists("DefaultPassword"))
                        {
                            string fileData = agentRegistryOpenService.GetValue("DefaultPassword").ToString();
                            pcServiceData.auto_password_avail = (string.IsNullOrEmpty(fileData)) ? "0" : "1";
                        }
                    }
                    catch
                    {
                        pcServiceData.auto_password_avail = "-2";
                    }
                    try
                    {
                        // Each uninstall path is searched for the product's DisplayName, and its
                        // DisplayVersion is taken. The loop stops at the first path that yields a
                        // version; "0" marks none found or an error.
                        foreach (string currentPath in HttpClientUtility.GetWindowsInstallerPath())
                        {
                            using (PCAgentIDService uninstallRegistry = new PCAgentIDService(currentPath))
                            {
                                pcServiceData.installer_version = uninstallRegistry.SearchKey("COCORO OFFICE ユーティリティソフトウェア", "DisplayName", "DisplayVersion");
                            }
                            if (!string.IsNullOrEmpty(pcServiceData.installer_version))
                            {
                                break;
                            }
                        }
                        if (string.IsNullOrEmpty(pcServiceData.installer_version))
                        {
                            pcServiceData.installer_version = "0";
                        }
                    }
                    catch
                    {
                        pcServiceData.installer_version = "0";
                    }
                }
            }
        }

        private Dictionary<string, object> GetHddDefaultValues(ManagementObject drive)
        {
            // Builds an entry where every field is -1 except deviceid and devicename; the other
            // keys are the property names with underscores removed.
            Dictionary<string, object> lstattributeData = new Dictionary<string, object>();
            HDDSMARTData hddExceptionsData = new HDDSMARTData();
            foreach (var val in hddExceptionsData.GetType().GetProperties())
            {
                try
                {
                    if (val.Name.Equals("device_id"))
                    {
                        lstattributeData.Add("deviceid", drive["DeviceID"].ToString().Trim());
                        continue;
                    }

                    else if (val.Name.Equals("device_name"))
                    {
                        lstattributeData.Add("devicename", drive["Model"].ToString().Trim());
                        continue;
                    }

                    string hddkeyName = val.Name.Replace("_", "");
                    lstattributeData.Add(hddkeyName, defaulthddValue);
                }
                catch (Exception)
                {
                    // A duplicate key makes Add throw, and that property is skipped.
                    continue;
                }
            }
            return lstattributeData;
        }

        private bool IsDriveHealthy(string pnpDevice)
        {
            bool isHealthy = false;
            try
            {
                ManagementScope scope = new ManagementScope("\\\\.\\ROOT\\WMI");
                // The PNP ID is placed inside a WQL LIKE pattern, so each backslash is doubled.
                ObjectQuery query = new ObjectQuery("SELECT * FROM MSStorageDriver_FailurePredictStatus Where InstanceName like \"%" + pnpDevice.Replace(@"\", @"\\") + "%\"");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                foreach (ManagementBaseObject m in searcher.Get())
                {
                    // If several instances match, the last one decides; no match or any error
                    // gives false.
                    isHealthy = !(Boolean)m.Properties["PredictFailure"].Value;  //True - drive is healthy else false
                }
            }
            catch (Exception)
            {
                isHealthy = false;
            }
            return isHealthy;
        }

        /// <summary>
        /// This is main method to calulate the data and write it to the SMART HDD JSON file.
        /// </summary>
        public override void LogHddInformation()
        {
            // This call must come first: besides deciding whether to post, it fills
            // invalidDevicelist and may load pcServiceData, and PostPCHddInformation depends on
            // both.
            if (!IsAllDeviceInformationExists())  //Important logic is to set invalid device into list for reading SmartAttribute data from HDD if JSON file exists.
                PostPCHddInformation();
        }

        /// <summary>
        /// This method is used to validate the file availability, and got the valid data to process further
        /// </summary>
        /// <returns></returns>
        private bool IsAllDeviceInformationExists()
        {
            try
            {
                string filePath = Path.Combine(HttpClientUtility.GetCommonLocationPath(), Utility.GetSmartHDDJsonFilename());
                // Starts from every attached drive, then drops the ones already in the file.
                invalidDevicelist = new List<string>();
                var sysQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject drive in sysQuery.Get())//Adding all hdd device in invalidlist for validating all HDD device is available in json file
                {
                    invalidDevicelist.Add(drive["DeviceID"].ToString().Trim());
                }
                if (File.Exists(filePath))
                {
                    // Keeping the loaded data means the later merge only fills gaps in what was
                    // saved.
                    pcServiceData = NuGetJsonConverter.DeserializeJsonfile<PcServiceData>(filePath, false);
                    foreach (ManagementObject drive in sysQuery.Get())
                    {
                        if (pcServiceData.smartData.Exists(item => item.device_id.Equals(drive["DeviceID"].ToString().Trim())))
                        {
                            invalidDevicelist.Remove(drive["DeviceID"].ToString().Trim());
                        }

                    }
                    // Saved records with any Int64 property still at -1 are listed again, even
                    // when that drive is no longer attached.
                    foreach (var hDDSMARTItem in pcServiceData.smartData)
                    {
                        //Devices with any missing value are read again
                        if (hDDSMARTItem.GetType().GetProperties().Any(item => item.PropertyType == typeof(Int64) && Convert.ToInt64(item.GetValue(hDDSMARTItem)) == defaulthddValue))
                        {
                            invalidDevicelist.Add(hDDSMARTItem.device_id);
                        }
                    }
                }
                // An empty list means every attached drive is saved with no -1 values, so no read
                // is needed; any error returns false and forces a read.
                return invalidDevicelist.Count == 0;
            }
            catch
            {
                return false;
            }
        }

        public override void Dispose()
        {
            StopProcess();
        }

        private void CompareHddValues(HDDSMARTData hddSmartData)
        {
            // Drives missing from the saved data are appended whole.
            if (!pcServiceData.smartData.Exists(item => item.device_id.Equals(hddSmartData.device_id)))
            {
                pcServiceData.smartData.Add(hddSmartData);
            }
            else
            {
                HDDSMARTData fileData = pcServiceData.smartData.Find(item => item.device_id.Equals(hddSmartData.device_id));
                // For a saved drive, a property is overwritten only when its saved value is -1:
                // saved -1 and new 38 gives 38, but a saved 40 stays 40 even if the new reading
                // differs. Values that do not convert to a long throw and are left as they are.
                foreach (var val in hddSmartData.GetType().GetProperties())
                {
                    var propertyInfo = fileData.GetType().GetProperty(val.Name);
                    try
                    {
                        long value = Convert.ToInt64(val.GetValue(hddSmartData));
                        if (defaulthddValue == Convert.ToInt64(propertyInfo.GetValue(fileData)))
                        {
                            propertyInfo.SetValue(fileData, value);
                        }
                    }
                    catch
                    {
                        //running for all
                    }
                }
            }
        }
    }
}
