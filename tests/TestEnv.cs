using APIConnector;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Program.Tests
{
    /// <summary>
    /// What the tests share: the agent's registry key (endpoint "dev", so posts go to the gateway
    /// stand-in that .ci/run starts) and the stand-in's records file.
    /// </summary>
    internal static class TestEnv
    {
        public static string RecordsFile
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GATEWAY_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".cache", "program-gateway");
                }
                return Path.Combine(dir, "records.jsonl");
            }
        }

        /// <summary>
        /// Resets the agent key to endpoint "dev" with the given tenant and returns how many records
        /// the gateway holds so far.
        /// </summary>
        public static int ResetAgentKey(string tenant = "T1")
        {
            Registry.CurrentUser.DeleteSubKeyTree(HttpClientUtility.GetCurrentUserRegPath(), false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(HttpClientUtility.GetCurrentUserRegPath()))
            {
                key.SetValue("endpoint", "dev");
                if (tenant != null) key.SetValue("tenant_id", tenant);
            }
            return Records().Count;
        }

        public static List<JObject> Records(int skip = 0)
        {
            return File.Exists(RecordsFile)
                ? File.ReadAllLines(RecordsFile).Skip(skip).Select(JObject.Parse).ToList()
                : new List<JObject>();
        }

        public static void SetMark(PCAgentIDType mark, DateTime loggedTime)
        {
            using (var service = new PCAgentIDService())
            {
                service.SetValue(mark.ToString(), NuGetJsonConverter.SerializeStatusJson(new PostMessageUpdated { LoggedTime = loggedTime }));
            }
        }

        public static string CommonFolder()
        {
            Directory.CreateDirectory(HttpClientUtility.GetCommonLocationPath());
            return HttpClientUtility.GetCommonLocationPath();
        }
    }
}
