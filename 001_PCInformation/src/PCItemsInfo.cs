/*
 * Gathers a machine snapshot into one string-keyed dictionary. It holds every readable property of
 * a HardWareInformation object, antivirus and firewall products from the WMI SecurityCenter2
 * namespace, and disk SMART data read from a dated JSON file and merged with the fixed disks WMI
 * reports. GetPCItems runs the four readers in turn against the shared dictionary, and each adds
 * its keys with Dictionary.Add. The three WMI readers catch their own failures and give any key
 * they have not yet added an empty list, false or a default. The SMART reader can block the
 * calling thread while it waits for the file.
 */
using APIConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;


namespace PCInformation
{
    public class PCItemsInfo : IPCItemsInfo
    {
        /// <summary>
        /// Assigned afresh by each GetPCItems call; GetHardwareInformation reads it, so it must run
        /// after the assignment.
        /// </summary>
        private IPCStatusInfo statusInfo;

        public PCItemsInfo()
        { }

        public object GetPCItems()
        {
            statusInfo = new HardWareInformation();
            Dictionary<string, object> itemsvaluelist = new Dictionary<string, object>();

            GetHardwareInformation(itemsvaluelist);
            ReadAntiVirusDetails(itemsvaluelist);
            ReadFirewallDetails(itemsvaluelist);
            ReadHDDSMARTData(itemsvaluelist);

            return itemsvaluelist;
        }

        private void GetHardwareInformation(Dictionary<string, object> itemsvaluelist)
        {
            // Type.GetProperties returns all public properties of the runtime type, so a
            // subclass's extra properties are included, each stored under its own name.
            foreach (System.Reflection.PropertyInfo info in statusInfo.GetType().GetProperties())
            {
                try
                {
                    // Any failure for one property is swallowed and only that property is left
                    // out, such as a getter that throws, an indexed property or a name already in
                    // the dictionary.
                    itemsvaluelist.Add(info.Name, statusInfo.GetType().GetProperty(info.Name).GetValue(statusInfo, null));
                }
                catch (Exception)
                {
                }
            }
        }

        private void ReadHDDSMARTData(Dictionary<string, object> itemsvaluelist)
        {
            // Runs before the try and may block for the pause interval. It returns IsValid or
            // NotValid, and on NotValid the file is not read, so a fresh PcAgentServiceData
            // supplies every value below.
            var validate = GetHDDValidateState();
            try
            {
                // Collects the Model of each disk whose MediaType contains "fixed" in any case;
                // models matched to SMART entries are removed below, and the rest get entries of
                // their own.
                var storage_model = new List<string>();
                var serviceData = new PcAgentServiceData();
                using ManagementObjectSearcher modelList = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                using ManagementObjectCollection hdds = modelList.Get();
                foreach (ManagementObject hdd in hdds)
                {
                    // The null-conditional with == true skips disks without a MediaType, but a
                    // fixed disk whose Model is null still throws into the catch below.
                    if (hdd.Properties["MediaType"].Value?.ToString().ToLower().Trim().Contains("fixed") == true)
                        storage_model.Add(hdd.Properties["Model"].Value.ToString());
                }

                if (HDDValidationState.NotValid != validate)
                {
                    // The validation step already parsed this file and discarded the result, so it
                    // is read a second time; a failure now goes to the catch and the fallbacks are
                    // used.
                    serviceData = NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(GetHDDFilepath());
                }

                itemsvaluelist.Add("smart_info", serviceData.smartData);
                itemsvaluelist.Add("auto_update_options", serviceData.auto_update_options);
                itemsvaluelist.Add("no_auto_update", serviceData.no_auto_update);
                itemsvaluelist.Add("auto_admin_logon", serviceData.auto_admin_logon);
                itemsvaluelist.Add("auto_username_avail", serviceData.auto_username_avail);
                itemsvaluelist.Add("auto_password_avail", serviceData.auto_password_avail);
                itemsvaluelist.Add("installer_version", serviceData.installer_version);
                // Items are updated in place, and each matched model is crossed off storage_model.
                // List.Remove drops only the first equal name, so two disks of one model leave one
                // name behind. If the file gave no list, the cast list is null and the foreach
                // throws; all seven keys are present by then, so the catch adds nothing.
                foreach (var item in (List<SmartHDDInfo>)itemsvaluelist["smart_info"])
                {
                    if (!string.IsNullOrEmpty(item.device_name))
                    {
                        var driveletters = GetDriveList(item.device_name);
                        item.drive_letter = (List<string>)driveletters["drive_letter"];
                        storage_model.Remove(item.device_name);
                    }
                }

                // Fixed disks the file did not name get a new SmartHDDInfo with only the model and
                // its drive letters. Example: WMI reports models A and B and the file lists A, so
                // B is appended.
                foreach (var list in storage_model)
                {
                    serviceData.smartData.Add(new SmartHDDInfo());
                    serviceData.smartData[serviceData.smartData.Count() - 1].device_name = list;
                    var driveletters = GetDriveList(list);
                    serviceData.smartData[serviceData.smartData.Count() - 1].drive_letter = (List<string>)driveletters["drive_letter"];
                }
            }
            catch (Exception)
            {
                // Keys added before the failure keep their values; only missing keys get
                // fallbacks.
                if (!itemsvaluelist.Keys.Contains("smart_info"))
                {
                    itemsvaluelist.Add("smart_info", new List<SmartHDDInfo>());
                }

                if (!itemsvaluelist.Keys.Contains("auto_update_options"))
                {
                    itemsvaluelist.Add("auto_update_options", "-1");
                }

                if (!itemsvaluelist.Keys.Contains("no_auto_update"))
                {
                    itemsvaluelist.Add("no_auto_update", "-1");
                }

                // The remaining keys take the defaults of a new PcAgentServiceData.
                var defaults = new PcAgentServiceData();
                foreach (var key in new[] { "auto_admin_logon", "auto_username_avail", "auto_password_avail", "installer_version" })
                {
                    if (!itemsvaluelist.Keys.Contains(key))
                    {
                        // Reads the property by reflection from the fresh object, so these four
                        // keys must remain names of public properties of PcAgentServiceData.
                        itemsvaluelist.Add(key, typeof(PcAgentServiceData).GetProperty(key).GetValue(defaults));
                    }
                }
            }
        }

        private void ReadAntiVirusDetails(Dictionary<string, object> itemsvaluelist)
        {
            try
            {
                // Each product whose displayName or productState cannot be read or checked is
                // skipped by the inner catch. A failing connection or query goes to the outer
                // catch, which stores an empty list.
                using (ManagementObjectSearcher wmiData = new ManagementObjectSearcher(@"\\" + System.Environment.MachineName + @"\root\SecurityCenter2",
                    "SELECT * FROM AntivirusProduct"))
                {
                    var securityInfos = new List<SecurityInfo>();
                    foreach (ManagementObject virusChecker in wmiData.Get())
                    {
                        try
                        {
                            securityInfos.Add(new SecurityInfo
                            {
                                name = virusChecker["displayName"].ToString(),
                                enabled = IsSecuritySystemEnabled(Convert.ToInt32(virusChecker["productState"]))
                            });
                        }
                        catch
                        {
                        }
                    }
                    itemsvaluelist.Add("anti_virus_software", securityInfos);
                }
            }
            catch (Exception)
            {
                if (!itemsvaluelist.Keys.Contains("anti_virus_software"))
                {
                    itemsvaluelist.Add("anti_virus_software", new List<SecurityInfo>());
                }
            }
        }

        private bool IsSecuritySystemEnabled(int productStateInInteger)
        {
            // Converts the state to uppercase hex digits and requires the fourth digit from the
            // right to be 1 and the third to be 0 or 1. Example: 4096 is hex 1000, giving
            // [1,0,0,0], so the result is true. char.GetNumericValue yields -1 for the letters A
            // to F, and fewer than four digits make ElementAt throw, which the callers' inner
            // catch handles.
            var productStateAsHex = productStateInInteger.ToString("X").ToArray().ToList().ConvertAll<int>(item => (int)char.GetNumericValue(item)).ToArray();
            Int32 productLength = productStateAsHex.Length;

            if (productStateAsHex.ElementAt(productLength - 4) != 1 || (productStateAsHex.ElementAt(productLength - 3) != 0 &&
                productStateAsHex.ElementAt(productLength - 3) != 1))
                return false;
            return true;
        }

        private void ReadFirewallDetails(Dictionary<string, object> itemsvaluelist)
        {
            try
            {
                using (ManagementObjectSearcher wmiData = new ManagementObjectSearcher(@"\\" + System.Environment.MachineName + @"\root\SecurityCenter2",
                   "SELECT * FROM FirewallProduct"))
                {
                    var securityInfos = new List<SecurityInfo>();
                    // The Windows Firewall entry goes first, inside the same try, so a COM failure
                    // there also reaches the catch and firewall_software becomes an empty list.
                    securityInfos.Add(GetWindowsFirewallInformation());
                    foreach (ManagementObject firewall in wmiData.Get())
                    {
                        try
                        {
                            securityInfos.Add(new SecurityInfo
                            {
                                name = firewall["displayName"].ToString(),
                                enabled = IsSecuritySystemEnabled(Convert.ToInt32(firewall["productState"]))
                            });
                        }
                        catch
                        {
                        }
                    }
                    itemsvaluelist.Add("firewall_software", securityInfos);
                    var firewallContains = securityInfos.FindAll(firewallObj => !firewallObj.enabled);
                    // True when at least one entry is enabled. Example: three entries with two
                    // disabled give 2 < 3, true; with all three disabled, 3 < 3 is false.
                    itemsvaluelist.Add("is_firewall_on", firewallContains.Count < securityInfos.Count);
                }
            }
            catch (Exception)
            {
                if (!itemsvaluelist.Keys.Contains("firewall_software"))
                {
                    itemsvaluelist.Add("firewall_software", new List<SecurityInfo>());
                }
                if (!itemsvaluelist.Keys.Contains("is_firewall_on"))
                {
                    itemsvaluelist.Add("is_firewall_on", false);
                }
            }
        }

        private SecurityInfo GetWindowsFirewallInformation()
        {
            // With throwOnError false, a missing ProgID returns null here; CreateInstance then
            // throws, and ReadFirewallDetails catches it. Only the current profile's state is
            // reported.
            Type NetFwMgrType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
            NetFwTypeLib.INetFwMgr fwMgr = Activator.CreateInstance(NetFwMgrType) as NetFwTypeLib.INetFwMgr;
            return new SecurityInfo
            {
                name = "Windows Firewall",
                enabled = fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled
            };
        }

        private DateTime GetValidDateTime(object dateTimeObj)
        {
            DateTime dateTimeMin = new DateTime(1960, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            if (dateTimeObj == null)
            {
                return dateTimeMin;
            }

            DateTime validDateTime = new DateTime(((DateTime)dateTimeObj).Ticks, DateTimeKind.Utc);
            if (validDateTime < dateTimeMin)
            {
                validDateTime = dateTimeMin;
            }

            return validDateTime;
        }

        /// <summary>
        /// Returns "drive_letter" as a List of letters without the colon, such as "C". If no disk
        /// model matches the list stays empty.
        /// </summary>
        private Dictionary<string, Object> GetDriveList(string deviceName)
        {
            var parms = new Dictionary<string, Object>();
            // The key starts with an empty list and is always returned, so callers can cast it
            // even when every WMI step fails.
            parms.Add("drive_letter", new List<string>());
            try
            {
                using ManagementObjectSearcher modelList = new ManagementObjectSearcher("select * from Win32_DiskDrive");
                using ManagementObjectCollection hdds = modelList.Get();
                foreach (ManagementObject hdd in hdds)
                {
                    try
                    {
                        // Model must equal deviceName exactly, case included; a disk with a null
                        // Model throws here and is skipped.
                        if (!hdd.Properties["Model"].Value.ToString().Equals(deviceName))
                        {
                            continue;
                        }
                        var driveletters = new List<string>();
                        using ManagementObjectSearcher query = new ManagementObjectSearcher(
                            $"associators of {{{hdd.Path.RelativePath}}} where AssocClass = Win32_DiskDriveToDiskPartition"
                        );
                        using ManagementObjectCollection partitions = query.Get();
                        foreach (ManagementObject mo in partitions)
                        {
                            try
                            {
                                using ManagementObjectSearcher driveDetails = new ManagementObjectSearcher(
                                 $"associators of {{{mo.Path.RelativePath}}} where AssocClass = Win32_LogicalDiskToPartition"
                                );
                                using ManagementObjectCollection drives = driveDetails.Get();
                                foreach (ManagementObject drive in drives)
                                {
                                    try
                                    {
                                        // A name without a colon makes IndexOf return -1 and
                                        // Substring throw, so that drive is skipped.
                                        driveletters.Add(drive.Properties["Name"].Value.ToString().Substring(0, drive.Properties["Name"].Value.ToString().IndexOf(":")));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        parms["drive_letter"] = driveletters;
                        // Stops at the first matching disk, so when two disks share a model only
                        // the first one's letters are returned.
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception) { }
            return parms;
        }

        /// <summary>
        /// Waits for today's SMART file: one 60 second pause if it is missing or unreadable, then
        /// one more check that gives up.
        /// </summary>
        private HDDValidationState GetHDDValidateState()
        {
            // Returns only IsValid or NotValid: the FileExists pass succeeds or falls through its
            // finally to ReadData, and the ReadData pass always ends the loop. Both parses are
            // discarded.
            bool HDDRetry = true;
            HDDValidationState retryMode = HDDValidationState.FileExists;
            while (HDDRetry)
            {
                switch (retryMode)
                {
                    case HDDValidationState.FileExists:
                        try
                        {
                            if (!File.Exists(GetHDDFilepath()))
                            {
                                PauseReadingInfo(HttpClientUtility.PAUSE_READ_INFO_INTERVAL);
                            }
                            else
                            {
                                NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(GetHDDFilepath());
                                retryMode = HDDValidationState.IsValid;
                                HDDRetry = false;
                            }
                        }
                        catch (System.Exception)
                        {
                            PauseReadingInfo(HttpClientUtility.PAUSE_READ_INFO_INTERVAL);
                        }
                        finally
                        {
                            if (HDDRetry)
                            {
                                retryMode = HDDValidationState.ReadData;
                            }
                        }
                        break;
                    case HDDValidationState.ReadData:
                        try
                        {
                            // The path is rebuilt from the current date, so if midnight passes
                            // during the pause this check looks for the next day's file.
                            if (File.Exists(GetHDDFilepath()))
                            {
                                NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(GetHDDFilepath());
                                retryMode = HDDValidationState.IsValid;
                            }
                            else
                            {
                                retryMode = HDDValidationState.NotValid;
                            }
                        }
                        catch
                        {
                            retryMode = HDDValidationState.NotValid;
                        }
                        finally
                        {
                            HDDRetry = false;
                        }
                        break;
                }
            }
            return retryMode;
        }

        private void PauseReadingInfo(int seconds)
        {
            // Blocks the calling thread; the seconds are converted to milliseconds.
            System.Threading.Thread.Sleep(seconds * 1000);
        }

        private string GetHDDFilepath()
        {
            // The configured prefix plus the local year, two-digit month and two-digit day, so
            // month 3 day 7 ends in 0307.json.
            var HDDFileName = HttpClientUtility.GetHDDFilePrefix() + string.Format("{0}{1:00}{2:00}.json", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            return Path.Combine(HttpClientUtility.GetCommonLocationPath(), HDDFileName);
        }
    }
}
