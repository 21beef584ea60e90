/*
 * Collects disk health data with smartctl.exe from the program's folder. It writes that data to
 * one JSON file, together with Windows Update and automatic-logon registry settings and an
 * installer version. LogHddInformation makes sure the common folder exists and then runs the
 * chain. That chain is a device scan, one smartctl query per device, conversion of each result
 * into an HDDSMARTData row keyed by a WMI device id, and an overwrite of the output file. An error
 * for a single device or property is caught so the rest are still written. An error outside those
 * inner handlers ends the run without writing.
 */
using APIConnector;
using System;
using Microsoft.Win32;
using PCAgent.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using PCAgent.Model;
using System.Management;

namespace PCAgent
{
    public class ProcessController : HddReaderBaseClass
    {
        public override void LogHddInformation()
        {
            // The folder receives the scan and per-device JSON files passed to
            // Utility.GetProcessCmdOutput as well as the final output, so it is created first.
            if (!Directory.Exists(HttpClientUtility.GetCommonLocationPath()))
            {
                Directory.CreateDirectory(HttpClientUtility.GetCommonLocationPath());
            }
            ExecuteSmartCtlProcess();
        }

        private void ExecuteSmartCtlProcess()
        {
            try
            {
                //To GetDeviceList
                List<SSmartHddInfoList> result = new List<SSmartHddInfoList>();

                var deviceListJsonFile = Path.Combine(HttpClientUtility.GetCommonLocationPath(), "devicelist.json");
                var smartctlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "smartctl.exe");

                // The scan result is read as SDeviceInfoList, and each listed device name is then
                // queried on its own. A null result or devices list ends in the outer catch.
                foreach (var item in Utility.GetProcessCmdOutput<SDeviceInfoList>(string.Format("\"{0}\" --scan", smartctlPath), deviceListJsonFile).devices)
                {
                    try
                    {
                        var smartHddInfo = GetSmartHddData(item.name);
                        if (smartHddInfo == null)
                        {
                            continue;
                        }
                        // Only devices that report ATA attributes or an NVMe health log are kept.
                        if (smartHddInfo.ata_smart_attributes != null || smartHddInfo.nvme_smart_health_information_log != null)
                        {
                            result.Add(smartHddInfo);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }

                LogSmartctlHddValuestoJson(ConvertSmartctlHddData(result));
            }
            catch
            {

            }
        }

        /// <summary>
        /// For each device, builds a flat map from names to text by switching on each property's
        /// lower-cased type name. It then fills a new HDDSMARTData by looking up each property's
        /// HDDSmartDataAttribute name in that map. index moves in step with the foreach, so
        /// result[index] is the current item.
        /// </summary>
        private PcServiceData ConvertSmartctlHddData(List<SSmartHddInfoList> result)
        {
            int index = 0;

            PcServiceData pcServiceData = new PcServiceData();
            Dictionary<string, string> key_value = null;
            foreach (SSmartHddInfoList item in result)
            {
                key_value = new Dictionary<string, string>();

                var properties = item.GetType().GetProperties();
                int rowIndex;
                for (int i = 0; i < properties.Length; i++)
                {
                    var prop = properties[i];

                    try
                    {
                        // The switch compares against a lower-cased type name, so a constant with
                        // upper-case letters would never match. Types that match no case are
                        // ignored.
                        switch (prop.PropertyType.Name.ToLower())
                        {
                            //String
                            case Constants.String:
                                // A null property value throws here, and only that one property is
                                // skipped by the catch below.
                                key_value.Add(prop.Name, prop.GetValue(item).ToString());
                                break;

                            //SATASSmartAttributes
                            case Constants.SATASSmartAttributes:
                                rowIndex = 0;
                                // A repeated attribute name makes Add throw, which ends this
                                // branch with only the attributes before it added.
                                foreach (STable attributes in item.ata_smart_attributes.table)
                                {

                                    // Takes the third colon-separated part of the serialized raw
                                    // object and strips the trailing line end and "}". This relies on the
                                    // layout of the JSON text produced by the converter.
                                    key_value.Add(attributes.name, result[index].ata_smart_attributes.table[rowIndex].raw.ToString().Split(':')[2].Replace(Environment.NewLine + "}", "").Trim());
                                    rowIndex++;
                                }

                                break;

                            //Object
                            case Constants.Obj:
                                // Keeps the text after the first colon, with the closing line end
                                // and brace removed. A value without a colon throws, and the
                                // property is skipped.
                                key_value.Add(prop.Name, prop.GetValue(item).ToString().Split(':')[1].Replace(Environment.NewLine + "}", "").Trim());
                                break;

                            //NVMe
                            case Constants.NVMe:
                                // Uses the indexer rather than Add, so these keys overwrite
                                // earlier entries instead of throwing.
                                key_value[Constants.temperature] = item.nvme_smart_health_information_log.temperature.ToString();
                                key_value[Constants.power_on_time] = item.nvme_smart_health_information_log.power_on_hours.ToString();
                                break;

                            default:
                                break;
                        }
                    }
                    catch
                    {
                    }
                }

                // A device without serial_number or model_name cannot be identified and is left
                // out.
                if (!key_value.ContainsKey(Constants.serial_number) || !key_value.ContainsKey(Constants.model_name))
                {
                    index++;
                    continue;
                }
                var deviceId = GetDeviceId(key_value[Constants.serial_number], key_value[Constants.model_name]);

                // A second device that resolves to the same device id is not added; the first
                // one's values stay.
                if (!pcServiceData.smartData.Exists(smartDataitem => smartDataitem.device_id.Equals(deviceId)))
                {

                    pcServiceData.smartData.Add(new HDDSMARTData());
                    int dataItemIndex = pcServiceData.smartData.Count - 1;

                    properties = pcServiceData.smartData[dataItemIndex].GetType().GetProperties();
                    for (int i = 0; i < properties.Length; i++)
                    {
                        var prop = properties[i];
                        try
                        {
                            var attribute = prop.GetCustomAttribute<HDDSmartDataAttribute>();

                            // device_name is copied as it is, while other fields have quotes
                            // stripped and go through GetConvertedValue. A property with no
                            // HDDSmartDataAttribute, or whose name is not in the map, throws and
                            // keeps its default value.
                            if (prop.Name.Equals(Constants.device_name))
                            {
                                prop.SetValue(pcServiceData.smartData[dataItemIndex], key_value[attribute.AttributeName]);
                            }
                            else if (prop.Name.Equals(Constants.device_id))
                            {
                                prop.SetValue(pcServiceData.smartData[dataItemIndex], deviceId);
                            }
                            else
                            {
                                prop.SetValue(pcServiceData.smartData[dataItemIndex], key_value[attribute.AttributeName].Replace("\"", "").GetConvertedValue());
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }

                }
                index++;
            }

            // Each Windows Update value replaces the default only when it is present and
            // non-empty.
            using (var pcAgentIDService = new PCAgentIDService(RegistryHive.LocalMachine, HttpClientUtility.GetWindowsUpdateLocationPath()))
            {
                var auoptions = pcAgentIDService.GetValue(Constants.AUOptions)?.ToString();
                var noautoupdate = pcAgentIDService.GetValue(Constants.NoAutoUpdate)?.ToString();

                pcServiceData.auto_update_options = !string.IsNullOrEmpty(auoptions) ? auoptions : pcServiceData.auto_update_options;
                pcServiceData.no_auto_update = !string.IsNullOrEmpty(noautoupdate) ? noautoupdate : pcServiceData.no_auto_update;
            }

            using (var pcAgentIDService = new PCAgentIDService(RegistryHive.LocalMachine, HttpClientUtility.GetAutoLogonRegPath()))
            {
                try
                {
                    if (pcAgentIDService.IsKeyExists(Constants.AutoAdminLogon))
                    {
                        var value = pcAgentIDService.GetValue(Constants.AutoAdminLogon)?.ToString();
                        // Any non-empty value other than "0" counts as on.
                        pcServiceData.auto_admin_logon = !string.IsNullOrEmpty(value) && !value.Equals("0") ? Constants.ON : Constants.OFF;
                    }
                }
                catch
                {
                    pcServiceData.auto_admin_logon = Constants.ERROR_ACCESS;
                }

                try
                {
                    // For the default user name and password, only whether a value is present is
                    // recorded, never the value itself.
                    if (pcAgentIDService.IsKeyExists(Constants.DefaultUserName))
                    {
                        var value = pcAgentIDService.GetValue(Constants.DefaultUserName)?.ToString();
                        pcServiceData.auto_username_avail = !string.IsNullOrEmpty(value) ? Constants.AVALABLE : Constants.NA;
                    }
                }
                catch
                {
                    pcServiceData.auto_username_avail = Constants.ERROR_ACCESS;
                }

                try
                {
                    if (pcAgentIDService.IsKeyExists(Constants.DefaultPassword))
                    {
                        var value = pcAgentIDService.GetValue(Constants.DefaultPassword)?.ToString();
                        pcServiceData.auto_password_avail = !string.IsNullOrEmpty(value) ? Constants.AVALABLE : Constants.NA;
                    }
                }
                catch
                {
                    pcServiceData.auto_password_avail = Constants.ERROR_ACCESS;
                }

                try
                {
                    // Tries each installer registry location in turn and stops at the first that
                    // yields a version. "0" is stored when none does or when an error occurs.
                    foreach (var item in HttpClientUtility.GetWindowsInstallerPath())
                    {
                        using (PCAgentIDService regService = new PCAgentIDService(item))
                        {
                            pcServiceData.installer_version = regService.SearchKey(Constants.SearchValue, Constants.DisplayName, Constants.DisplayVersion);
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


            return pcServiceData;
        }

        private void LogSmartctlHddValuestoJson(PcServiceData pcServiceData)
        {
            using (var logger = new Logger(Path.Combine(HttpClientUtility.GetCommonLocationPath(), Utility.GetSmartHDDJsonFilename())))
            {
                logger.OverWrite(NuGetJsonConverter.SerializeStatusJson(pcServiceData));
            }
        }

        private SSmartHddInfoList GetSmartHddData(string deviceName)
        {
            // Slashes and commas are removed to form a file name, so "/dev/sda" becomes
            // "devsda.json".
            string deviceNameFileString = deviceName.Replace("/", "");
            deviceNameFileString = deviceNameFileString.Replace(",", "");
            string filename = $"{deviceNameFileString}.json";
            var deviceHddJsonFile = Path.Combine(HttpClientUtility.GetCommonLocationPath(), filename);
            var smartctlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "smartctl.exe");
            // -i requests identity information and -A the attributes; the device name is passed
            // unquoted.
            return Utility.GetProcessCmdOutput<SSmartHddInfoList>($"\"{smartctlPath}\" -i -A {deviceName}", deviceHddJsonFile);
        }



        public override void Dispose()
        {

        }

        /// <summary>
        /// Falls back to the serial number when no Win32_DiskDrive row matches. A row with the same
        /// serial number wins; otherwise the first row with the same model is used.
        /// </summary>
        private string GetDeviceId(string serialNumber, string modelName = "")
        {
            string deviceId = serialNumber;
            // A new WMI query runs on every call, which means once per device.
            using var wmiQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");
            using var rows = wmiQuery.Get();
            foreach (ManagementObject row in rows)
            {
                // The null-conditional check lets a row without a SerialNumber fall through to the
                // model match instead of throwing.
                if (row["SerialNumber"]?.ToString().Trim().Equals(serialNumber) == true)
                {
                    deviceId = row["DeviceID"].ToString().Trim();
                    break;
                }
                if (deviceId == serialNumber && row["Model"].ToString().Trim().Equals(modelName))
                {
                    deviceId = row["DeviceID"].ToString().Trim();
                }
            }
            return deviceId;
        }
    }
}
