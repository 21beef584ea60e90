using APIConnector;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace PCAgent
{
    public static class Utility
    {
        /// <summary>
        /// Today's SMART file name, PCHDDSMARTData_yyyyMMdd.json.
        /// </summary>
        public static string GetSmartHDDJsonFilename()
        {
            return $"{PCAgentConstants.HDD_LOG_FILE_NAME_PREFIX}{DateTime.Now:yyyyMMdd}.json";
        }

        /// <summary>
        /// Runs the command ("quoted program" then its arguments) with JSON output, keeps the
        /// output in jsonFile and returns it deserialized.
        /// </summary>
        public static T GetProcessCmdOutput<T>(string command, string jsonFile)
        {
            Match parts = Regex.Match(command, "^\"([^\"]+)\"\\s*(.*)$");
            var startInfo = new ProcessStartInfo(parts.Groups[1].Value, parts.Groups[2].Value + " -j")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                File.WriteAllText(jsonFile, output);
            }
            return NuGetJsonConverter.DeserializeJsonfile<T>(jsonFile);
        }

        /// <summary>
        /// Number text to the long a SMART property takes.
        /// </summary>
        public static long GetConvertedValue(this string value)
        {
            return long.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Names ProcessController uses: the type names it switches on, the smartctl and HDDSMARTData
    /// keys, and the registry value names and answers.
    /// </summary>
    public static class Constants
    {
        public const string String = "string";
        public const string Obj = "object";
        public const string SATASSmartAttributes = "satassmartattributes";
        public const string NVMe = "snvmesmarthealthlog";
        public const string temperature = "temperature";
        public const string power_on_time = "power_on_time";
        public const string serial_number = "serial_number";
        public const string model_name = "model_name";
        public const string device_name = "device_name";
        public const string device_id = "device_id";
        public const string AUOptions = "AUOptions";
        public const string NoAutoUpdate = "NoAutoUpdate";
        public const string AutoAdminLogon = "AutoAdminLogon";
        public const string DefaultUserName = "DefaultUserName";
        public const string DefaultPassword = "DefaultPassword";
        public const string ON = "1";
        public const string OFF = "0";
        public const string AVALABLE = "1";
        public const string NA = "0";
        public const string ERROR_ACCESS = "-2";
        public const string SearchValue = "COCORO OFFICE ユーティリティソフトウェア";
        public const string DisplayName = "DisplayName";
        public const string DisplayVersion = "DisplayVersion";
    }
}
