using APIConnector;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The console helpers, run through their own Main.
    /// </summary>
    public class ConsoleToolTests
    {
        internal static string RunMain(Assembly program, params string[] args)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                program.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static readonly Assembly CheckRegistory = typeof(checkregistory.MyBase64str).Assembly;

        [Fact]
        public void CheckRegistory_IpcMessageStoresValuesAndUninstallRemovesThem()
        {
            TestEnv.ResetAgentKey(null);
            using (var key = Registry.CurrentUser.CreateSubKey(HttpClientUtility.GetCurrentUserRegPath()))
            {
                key.SetValue("scheduletime", "01:00:00");
            }
            string json = "{\"tenantID\":\"T7\",\"userID\":\"U7\",\"endpoint\":\"staging\"}";

            RunMain(CheckRegistory, "ipc_message_PCAgent" + Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));

            using (var service = new PCAgentIDService())
            {
                Assert.Equal("T7", service.GetValue("tenant_id"));
                Assert.Equal("U7", service.GetValue("user_id"));
                Assert.Equal("staging", service.GetValue("endpoint"));

                RunMain(CheckRegistory, "--uninstall");

                Assert.False(service.IsKeyExists("tenant_id"));
                Assert.False(service.IsKeyExists("user_id"));
                Assert.False(service.IsKeyExists("endpoint"));
                Assert.Equal("01:00:00", service.GetValue("scheduletime"));
            }
        }

        [Fact]
        public void CheckRegistory_BadBase64PrintsExceptionAndStoresNothing()
        {
            TestEnv.ResetAgentKey(null);

            string output = RunMain(CheckRegistory, "ipc_message_PCAgent%%%");

            Assert.Contains("FormatException", output);
            using (var service = new PCAgentIDService())
            {
                Assert.False(service.IsKeyExists("tenant_id"));
            }
        }

        [Fact]
        public void Authenticator_MissingSharePrintsErrorLine()
        {
            Environment.SetEnvironmentVariable("MPR_SHARE_ROOT", Path.GetTempPath());

            string output = RunMain(typeof(Authenticator.MprWrapper).Assembly, @"\\nosuchserver\share");

            Assert.Equal("Error: " + new System.ComponentModel.Win32Exception(67).Message, output.Trim());
        }
    }
}
