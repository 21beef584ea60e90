/*
 * Runs PCAgent's disk and polling passes in this process through reflection. Its WMI and disk-tool
 * reads are fed from JSON files named by WMI_DATA_FILE and SMARTCTL_DATA_FILE, and the tests read
 * back the SMART file written to the common folder. The cases are a scheduler pass followed by a
 * second reader that fills only missing values, twin models told apart by serial number, a device
 * without a serial left out, an NVMe drive that could not be read, and the polling logger
 * recording the current minute.
 */
using APIConnector;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// 006_PCAgent's daily passes, run as the service runs them, over stand-in data.
    /// </summary>
    public class PCAgentTests
    {
        /// <summary>
        /// The Utility type is referenced only to locate the PCAgent assembly for the reflection
        /// calls.
        /// </summary>
        private static readonly System.Reflection.Assembly PCAgent = typeof(global::PCAgent.Utility).Assembly;
        /// <summary>
        /// Disk and Pnp tie the WMI disk entry to the SMART entries through their instance names.
        /// </summary>
        private static readonly string Disk = @"\\.\PHYSICALDRIVE0";
        private static readonly string Pnp = @"SCSI\DISK&VEN_&PROD_TESTDISK\4&1";

        /// <summary>
        /// Activator's true argument allows a non-public parameterless constructor, and
        /// GetType(typeName, true) throws if the name is not found. The method is invoked with no
        /// arguments, and the instance is returned so callers can make further calls such as
        /// StopScheduler.
        /// </summary>
        internal static object Run(string typeName, string method)
        {
            object instance = Activator.CreateInstance(PCAgent.GetType(typeName, true), true);
            instance.GetType().GetMethod(method).Invoke(instance, null);
            return instance;
        }

        /// <summary>
        /// One SATA disk for WMI; with smart, its ATA SMART data holds temperature 40 and seek
        /// error rate 7.
        /// </summary>
        internal static string WriteWmiData(bool smart)
        {
            // The JSON is keyed by WMI namespace and then class name, with each class holding an
            // array of instances.
            var root = new JObject
            {
                ["root\\cimv2"] = new JObject
                {
                    ["Win32_DiskDrive"] = new JArray(new JObject
                    {
                        ["DeviceID"] = Disk, ["Model"] = "TestDisk SATA", ["SerialNumber"] = "SN1",
                        ["PNPDeviceID"] = Pnp, ["MediaType"] = "Fixed hard disk media"
                    })
                }
            };
            if (smart)
            {
                // A 362-byte VendorSpecific buffer is filled with the records at offset 2 and a
                // 12-byte stride, so the first record fills bytes 2 to 7 and the second bytes 14
                // to 19.
                var bytes = new byte[362];
                byte[][] records = { new byte[] { 0xC2, 0, 0, 100, 100, 40 }, new byte[] { 0x07, 0, 0, 100, 100, 7 } };
                for (int i = 0; i < records.Length; i++) records[i].CopyTo(bytes, 2 + 12 * i);
                root["root\\WMI"] = new JObject
                {
                    ["MSStorageDriver_ATAPISmartData"] = new JArray(new JObject { ["InstanceName"] = Pnp + "_0", ["VendorSpecific"] = new JArray(bytes.Select(b => (int)b)) }),
                    ["MSStorageDriver_FailurePredictStatus"] = new JArray(new JObject { ["InstanceName"] = Pnp + "_0", ["PredictFailure"] = false })
                };
            }
            // WMI_DATA_FILE is pointed at this temp file, and the file is left in place for later
            // reads in the same process.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, root.ToString());
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", file);
            return file;
        }

        [Fact]
        public void HddDailyPass_WritesSmartFileAndSecondReaderFillsOnlyMissingValues()
        {
            TestEnv.ResetAgentKey();
            string smartctl = Path.GetTempFileName();
            // The disk-tool entry has the same model and serial as the WMI disk, with temperature
            // 35, 1234 power-on hours and 5 reallocated sectors.
            File.WriteAllText(smartctl, new JObject
            {
                ["/dev/sda"] = new JObject
                {
                    ["model_name"] = "TestDisk SATA", ["serial_number"] = "SN1",
                    ["temperature"] = new JObject { ["current"] = 35 },
                    ["power_on_time"] = new JObject { ["hours"] = 1234 },
                    ["ata_smart_attributes"] = new JObject
                    {
                        ["table"] = new JArray(new JObject { ["name"] = "Reallocated_Sector_Ct", ["raw"] = new JObject { ["value"] = 5, ["string"] = "5" } })
                    }
                }
            }.ToString());
            Environment.SetEnvironmentVariable("SMARTCTL_DATA_FILE", smartctl);
            // This WMI data has no SMART namespace, so the seek error rate stays unavailable and
            // is expected as -1 below.
            WriteWmiData(false);
            using (RegistryKey winlogon = Registry.LocalMachine.CreateSubKey(HttpClientUtility.GetAutoLogonRegPath()))
            using (RegistryKey update = Registry.LocalMachine.CreateSubKey(HttpClientUtility.GetWindowsUpdateLocationPath()))
            {
                winlogon.SetValue("AutoAdminLogon", "1");
                // An empty DefaultUserName is expected to appear as auto_username_avail "0".
                winlogon.SetValue("DefaultUserName", "");
                update.SetValue("AUOptions", "4");
                update.SetValue("NoAutoUpdate", "0");
            }
            string smartFile = Path.Combine(TestEnv.CommonFolder(), global::PCAgent.Utility.GetSmartHDDJsonFilename());
            File.Delete(smartFile);
            try
            {
                // The SMART file is read right after StartScheduler returns, so the assertions
                // expect that file to be written by then; the scheduler is stopped at once.
                object scheduler = Run("PCAgent.PCHddScheduler", "StartScheduler");
                scheduler.GetType().GetMethod("StopScheduler").Invoke(scheduler, null);

                var data = NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(smartFile);
                SmartHDDInfo disk = Assert.Single(data.smartData);
                // The temperature, hours and sector count come from the disk-tool data, and -1
                // marks the missing seek error rate.
                Assert.Equal(("TestDisk SATA", Disk, 35L, 1234L, 5L, -1L),
                             (disk.device_name, disk.device_id, disk.hdd_temperature, disk.power_on_hours, disk.reallocated_sectors_count, disk.seek_error_rate));
                Assert.Equal(("1", "0", "4", "0"), (data.auto_admin_logon, data.auto_username_avail, data.auto_update_options, data.no_auto_update));

                // This time the WMI data includes SMART attributes, so the second reader has a
                // seek error rate to supply.
                WriteWmiData(true);
                Run("PCAgent.PCHddClientController", "LogHddInformation");

                disk = NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(smartFile).smartData.Single();
                // Only the missing seek error rate is filled (7); the temperature stays 35 and the
                // reallocated count 5.
                Assert.Equal((35L, 7L, 5L), (disk.hdd_temperature, disk.seek_error_rate, disk.reallocated_sectors_count));
            }
            finally
            {
                File.Delete(smartFile);
                Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetAutoLogonRegPath(), false);
                Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetWindowsUpdateLocationPath(), false);
            }
        }
    
        /// <summary>
        /// When serial is null the serial_number key is left out, so that disk-tool entry has no
        /// serial.
        /// </summary>
        private static JObject SmartctlDisk(string model, string serial)
        {
            var disk = new JObject
            {
                ["model_name"] = model,
                ["ata_smart_attributes"] = new JObject { ["table"] = new JArray(new JObject { ["name"] = "Reallocated_Sector_Ct", ["raw"] = new JObject { ["value"] = 1, ["string"] = "1" } }) }
            };
            if (serial != null) disk["serial_number"] = serial;
            return disk;
        }

        /// <summary>
        /// Writes only the cimv2 disk list, with no WMI SMART namespace.
        /// </summary>
        private static void WriteDisks(params JObject[] disks)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, new JObject { ["root\\cimv2"] = new JObject { ["Win32_DiskDrive"] = new JArray(disks) } }.ToString());
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", file);
        }

        [Fact]
        public void SmartctlPass_GivesTwinModelsTheirOwnIdsAndLeavesOutDevicesWithoutSerial()
        {
            TestEnv.ResetAgentKey();
            string smartctl = Path.GetTempFileName();
            File.WriteAllText(smartctl, new JObject
            {
                ["/dev/sda"] = SmartctlDisk("Twin", "SN-A"), ["/dev/sdb"] = SmartctlDisk("Twin", "SN-B"), ["/dev/sdc"] = SmartctlDisk("Card", null)
            }.ToString());
            Environment.SetEnvironmentVariable("SMARTCTL_DATA_FILE", smartctl);
            // The WMI list holds the serial-less Card first, then Twin SN-A as drive 0 and Twin
            // SN-B as drive 1.
            WriteDisks(new JObject { ["DeviceID"] = @"\\.\PHYSICALDRIVE2", ["Model"] = "Card", ["SerialNumber"] = JValue.CreateNull() },
                       new JObject { ["DeviceID"] = Disk, ["Model"] = "Twin", ["SerialNumber"] = "SN-A" },
                       new JObject { ["DeviceID"] = @"\\.\PHYSICALDRIVE1", ["Model"] = "Twin", ["SerialNumber"] = "SN-B" });
            string smartFile = Path.Combine(TestEnv.CommonFolder(), global::PCAgent.Utility.GetSmartHDDJsonFilename());
            File.Delete(smartFile);
            try
            {
                Run("PCAgent.ProcessController", "LogHddInformation");

                var data = NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(smartFile);
                // Each Twin is matched by its serial number to its own device ID, in this order,
                // and the Card is dropped.
                Assert.Equal(new[] { Disk, @"\\.\PHYSICALDRIVE1" }, data.smartData.Select(d => d.device_id));
            }
            finally
            {
                File.Delete(smartFile);
                // Cleanup also removes the files named after /dev/sdb and /dev/sdc from the common
                // folder.
                foreach (string device in new[] { "devsdb.json", "devsdc.json" }) File.Delete(Path.Combine(TestEnv.CommonFolder(), device));
            }
        }

        [Fact]
        public void HddReader_StoresNoRecordForAnNvmeDriveItCouldNotRead()
        {
            TestEnv.ResetAgentKey();
            // The PNPDeviceID names an NVMe vendor, and this WMI data has no SMART entries for the
            // drive.
            WriteDisks(new JObject { ["DeviceID"] = Disk, ["Model"] = "TestDisk NVMe", ["SerialNumber"] = "SN9", ["PNPDeviceID"] = @"SCSI\DISK&VEN_NVME&PROD_TEST\4&1" });
            string smartFile = Path.Combine(TestEnv.CommonFolder(), global::PCAgent.Utility.GetSmartHDDJsonFilename());
            File.Delete(smartFile);
            try
            {
                Run("PCAgent.PCHddClientController", "LogHddInformation");

                // The SMART file is still written, but its smartData list must be empty.
                Assert.Empty(NuGetJsonConverter.DeserializeJsonfile<PcAgentServiceData>(smartFile).smartData);
            }
            finally
            {
                File.Delete(smartFile);
            }
        }

        [Fact]
        public void PollingLogger_AppendsTheCurrentMinute()
        {
            string file = HttpClientUtility.GetPollingloggerpath();
            // The log is deleted first so the entries read back come from this call.
            File.Delete(file);
            DateTime now = DateTime.Now;

            global::PCAgent.Implementations.PollingLogger.StartLogging();

            var polls = NuGetJsonConverter.DeserializeJsonfile<List<APIConnector.Model.PollingData>>(file, true);
            // The logged minute may be the next one if the clock passes a minute boundary between
            // reading now and logging, so either value is accepted.
            Assert.Contains(polls, p => p.poll_time == new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0)
                                        || p.poll_time == new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddMinutes(1));
        }
    }
}
