/*
 * Builds a WMI-shaped JSON document, points WMI_DATA_FILE at it and writes today's HDD file, then
 * checks what PCItemsInfo.GetPCItems returns and what PCStatusPostAsync builds and posts. Each
 * test first resets the agent key through TestEnv, so posts go to the dev endpoint with tenant T1.
 * Posting tests keep the gateway record count from that reset and later read only the records
 * after it. The HDD file is shared: WriteStatusData fills it, some tests rewrite or delete it, and
 * Dispose removes it. Registry values a test adds are removed in a finally block.
 */
using APIConnector;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PCInformation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZalviRo.Implementations;

namespace Program.Tests
{
    /// <summary>
    /// The PC status snapshot (001_PCInformation) over WMI stand-in data, and its post.
    /// </summary>
    public class PCStatusTests : IDisposable
    {
        /// <summary>
        /// The name is recomputed from DateTime.Now on every read, so setup, the tests and Dispose
        /// all use the name for the current local day.
        /// </summary>
        private static string HddFile
        {
            get { return Path.Combine(TestEnv.CommonFolder(), HttpClientUtility.GetHDDFilePrefix() + $"{DateTime.Now:yyyyMMdd}.json"); }
        }

        /// <summary>
        /// xUnit makes a new instance for each test and calls Dispose after it, so no test inherits
        /// today's HDD file; File.Delete does nothing when the file is already gone.
        /// </summary>
        public void Dispose()
        {
            File.Delete(HddFile);
        }

        /// <summary>
        /// Gives a WMI object path such as Win32_DiskDrive.DeviceID="\\\\.\\PHYSICALDRIVE0", with
        /// each backslash of the id doubled, which is the form the Antecedent and Dependent fields
        /// of the association rows use.
        /// </summary>
        private static string RelativePath(string cls, string id)
        {
            return $"{cls}.DeviceID=\"{id.Replace(@"\", @"\\")}\"";
        }

        /// <summary>
        /// MediaType is filled so the drive counts as a fixed disk; the second GetPCItems test adds
        /// a drive whose MediaType is null to show such drives are left out.
        /// </summary>
        private static JObject Disk(string id, string model)
        {
            return new JObject { ["DeviceID"] = id, ["Model"] = model, ["MediaType"] = "Fixed hard disk media" };
        }

        /// <summary>
        /// One association row joining two objects by their object paths, in the shape of
        /// Win32_DiskDriveToDiskPartition and Win32_LogicalDiskToPartition rows.
        /// </summary>
        private static JObject Link(string fromClass, string from, string toClass, string to)
        {
            return new JObject { ["Antecedent"] = RelativePath(fromClass, from), ["Dependent"] = RelativePath(toClass, to) };
        }

        /// <summary>
        /// Two fixed disks, the first holding partitions with C and D; one antivirus product, one
        /// disabled firewall product; a processor when cpu is given; and today's (empty) HDD file,
        /// so the snapshot does not wait for it.
        /// </summary>
        private static void WriteStatusData(string cpu)
        {
            // Only PHYSICALDRIVE0 is linked to partitions, so PHYSICALDRIVE1 is expected to come
            // back with no drive letters.
            const string disk0 = @"\\.\PHYSICALDRIVE0", part0 = "Disk #0, Partition #0", part1 = "Disk #0, Partition #1";
            // Drive letters reach a disk through two hops, disk to partition and partition to
            // logical disk, so Disk One ends up with C and D.
            var cimv2 = new JObject
            {
                ["Win32_DiskDrive"] = new JArray(Disk(disk0, "Disk One"), Disk(@"\\.\PHYSICALDRIVE1", "Disk Two")),
                ["Win32_DiskPartition"] = new JArray(new JObject { ["DeviceID"] = part0 }, new JObject { ["DeviceID"] = part1 }),
                ["Win32_LogicalDisk"] = new JArray(new JObject { ["DeviceID"] = "C:", ["Name"] = "C:" }, new JObject { ["DeviceID"] = "D:", ["Name"] = "D:" }),
                ["Win32_DiskDriveToDiskPartition"] = new JArray(Link("Win32_DiskDrive", disk0, "Win32_DiskPartition", part0), Link("Win32_DiskDrive", disk0, "Win32_DiskPartition", part1)),
                ["Win32_LogicalDiskToPartition"] = new JArray(Link("Win32_DiskPartition", part0, "Win32_LogicalDisk", "C:"), Link("Win32_DiskPartition", part1, "Win32_LogicalDisk", "D:")),
                ["Win32_ComputerSystem"] = new JArray(new JObject { ["TotalPhysicalMemory"] = 17179869184, ["Model"] = "Desk 1", ["PCSystemType"] = 1 })
            };
            // Leaving Win32_Processor out entirely is how the last test gets a snapshot with no
            // CPU name.
            if (cpu != null)
            {
                cimv2["Win32_Processor"] = new JArray(new JObject { ["Name"] = cpu, ["NumberOfCores"] = 4 });
            }
            // Top-level keys are namespace names; SecurityCenter2 supplies the product lists, and
            // the first test expects these productState values to read as antivirus enabled and
            // firewall off.
            var root = new JObject
            {
                ["root\\cimv2"] = cimv2,
                ["root\\SecurityCenter2"] = new JObject
                {
                    ["AntivirusProduct"] = new JArray(new JObject { ["displayName"] = "Guard AV", ["productState"] = 397312 }),
                    ["FirewallProduct"] = new JArray(new JObject { ["displayName"] = "Wall", ["productState"] = 393472 })
                }
            };
            // WMI_DATA_FILE is process-wide, so whichever WriteStatusData call ran last decides
            // what later snapshots in the process read.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, root.ToString());
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", file);
            // Serialized with no disks, so the snapshot's disks come only from WMI unless a test
            // rewrites this file.
            File.WriteAllText(HddFile, NuGetJsonConverter.SerializeStatusJson(new PcAgentServiceData()));
        }

        [Fact]
        public void GetPCItems_ListsFixedDisksWithLettersAndEnabledAntivirus()
        {
            TestEnv.ResetAgentKey();
            WriteStatusData("Test CPU");

            var items = (Dictionary<string, object>)new PCItemsInfo().GetPCItems();

            var disks = (List<SmartHDDInfo>)items["smart_info"];
            // Both WMI disks are reported in WMI order with their Model as device name.
            Assert.Equal(new[] { "Disk One", "Disk Two" }, disks.Select(d => d.device_name));
            // Logical disk names are C: and D:, but the letters come back without the colon.
            Assert.Equal(new[] { "C", "D" }, disks[0].drive_letter);
            Assert.Empty(disks[1].drive_letter);
            SecurityInfo antivirus = Assert.Single((List<SecurityInfo>)items["anti_virus_software"]);
            Assert.Equal("Guard AV", antivirus.name);
            Assert.True(antivirus.enabled);
            Assert.False((bool)items["is_firewall_on"]);
        }

        [Fact]
        public void GetPCItems_KeepsFileDisksWmiLacksAndPassesOverDisksWithoutMediaType()
        {
            TestEnv.ResetAgentKey();
            WriteStatusData("Test CPU");
            // Reads back the WMI file just written so a third drive can be appended without
            // rebuilding the whole document.
            string wmi = Environment.GetEnvironmentVariable("WMI_DATA_FILE");
            JObject root = JObject.Parse(File.ReadAllText(wmi));
            ((JArray)root["root\\cimv2"]["Win32_DiskDrive"]).Add(new JObject { ["DeviceID"] = @"\\.\PHYSICALDRIVE2", ["Model"] = "Card Reader", ["MediaType"] = JValue.CreateNull() });
            File.WriteAllText(wmi, root.ToString());
            var data = new PcAgentServiceData();
            // A disk WMI does not report, so the test can show disks from the file are kept.
            data.smartData.Add(new SmartHDDInfo { device_name = "Old Disk" });
            File.WriteAllText(HddFile, NuGetJsonConverter.SerializeStatusJson(data));

            var disks = (List<SmartHDDInfo>)((Dictionary<string, object>)new PCItemsInfo().GetPCItems())["smart_info"];

            // File disks come first, then WMI disks; Card Reader is absent because its MediaType
            // is null.
            Assert.Equal(new[] { "Old Disk", "Disk One", "Disk Two" }, disks.Select(d => d.device_name));
            Assert.Empty(disks[0].drive_letter);
            Assert.Equal(new[] { "C", "D" }, disks[1].drive_letter);
        }

        [Fact]
        public async Task GetPCItems_ReadsTheSmartFileWrittenWhileItWaits()
        {
            TestEnv.ResetAgentKey();
            WriteStatusData("Test CPU");
            // Removing the file makes GetPCItems wait; the writer creates it about two seconds
            // later with auto_update_options 4, and the assertion expects that value, so
            // GetPCItems must not return before the file exists.
            File.Delete(HddFile);
            Task writer = Task.Delay(2000).ContinueWith(_ => File.WriteAllText(HddFile, NuGetJsonConverter.SerializeStatusJson(new PcAgentServiceData { auto_update_options = "4" })));

            var items = (Dictionary<string, object>)new PCItemsInfo().GetPCItems();

            // Awaited before asserting so an exception in the writer fails this test.
            await writer;
            Assert.Equal("4", items["auto_update_options"]);
        }

        [Fact]
        public async Task PCStatus_PostsTheSnapshotWithCpuAndMachineValues()
        {
            int before = TestEnv.ResetAgentKey();
            WriteStatusData("Test CPU");
            var poster = new PCStatusPostAsync(new PCItemsInfo(), false);

            var model = (PCModelItems)poster.GetPostDataObject();
            // TotalPhysicalMemory 17179869184 (16 GiB) comes through as the long memory value,
            // while the computer name comes from the machine rather than the WMI data.
            Assert.Equal(("Test CPU", 17179869184L, Environment.MachineName), (model.cpu_name, model.memory, model.computer_name));
            Assert.False(string.IsNullOrEmpty(model.ipaddress));

            // Status 200 from the gateway; the one new record is found by skipping the count taken
            // at reset.
            Assert.Equal(200, (await poster.PostAsync(false)).StatusCode);
            JObject record = Assert.Single(TestEnv.Records(before));
            // tenant_id T1 comes from the agent key ResetAgentKey wrote.
            Assert.Equal(("pcstatus", "Test CPU", "T1"), ((string)record["operationType"], (string)record["cpu_name"], (string)record["tenant_id"]));
        }

        [Fact]
        public async Task PCStatus_WithoutCpuNameSendsOnlyOnLastAttemptWithRegistryName()
        {
            int before = TestEnv.ResetAgentKey();
            WriteStatusData(null);
            // The registry value under the CPU name path is what the final attempt falls back to
            // when WMI has no processor.
            using (RegistryKey cpu = Registry.LocalMachine.CreateSubKey(HttpClientUtility.GetCPUNameLocationPath()))
            {
                cpu.SetValue("ProcessorNameString", "Registry CPU");
            }
            try
            {
                var poster = new PCStatusPostAsync(new PCItemsInfo(), false);

                // Without a CPU name a non-final attempt returns -1 and posts nothing; passing
                // true as the final attempt posts with the registry name.
                Assert.Equal(-1, (await poster.PostAsync(false)).StatusCode);
                Assert.Empty(TestEnv.Records(before));

                Assert.Equal(200, (await poster.PostAsync(true)).StatusCode);
                Assert.Equal("Registry CPU", (string)Assert.Single(TestEnv.Records(before))["cpu_name"]);
            }
            finally
            {
                // Removed even when an assertion fails, so other tests do not pick up the registry
                // CPU name.
                Registry.LocalMachine.DeleteSubKeyTree(HttpClientUtility.GetCPUNameLocationPath(), false);
            }
        }
    }
}
