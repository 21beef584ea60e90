/*
 * Runs the console programs' entry points in this process through reflection, capturing what they
 * print, and checks the registry values, error lines and argument rules that result. The
 * checkregistory program stores values from a Base64 IPC message and removes them again with
 * --uninstall. The MPR wrapper is run against a share name with no server behind it.
 * ServiceControllerApp's argument check is tested before and after a service file appears in the
 * folder named by SCM_DATA_DIR.
 */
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
        /// <summary>
        /// Console.Out is swapped for a StringWriter and restored in finally, so the console is put
        /// back even if Main throws; Invoke passes args as Main's single string[] parameter.
        /// </summary>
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

        /// <summary>
        /// MyBase64str is referenced only to locate the checkregistory assembly.
        /// </summary>
        private static readonly Assembly CheckRegistory = typeof(checkregistory.MyBase64str).Assembly;

        [Fact]
        public void CheckRegistory_IpcMessageStoresValuesAndUninstallRemovesThem()
        {
            TestEnv.ResetAgentKey(null);
            using (var key = Registry.CurrentUser.CreateSubKey(HttpClientUtility.GetCurrentUserRegPath()))
            {
                // scheduletime is set beforehand so the test can show that --uninstall leaves it
                // in place.
                key.SetValue("scheduletime", "01:00:00");
            }
            string json = "{\"tenantID\":\"T7\",\"userID\":\"U7\",\"endpoint\":\"staging\"}";

            // The argument is the fixed prefix followed by the Base64 of UTF-8 JSON; tenantID,
            // userID and endpoint are expected to be stored as tenant_id, user_id and endpoint.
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

            // "%%%" is not valid Base64, so decoding raises FormatException; the program prints it
            // rather than letting it escape Main, and it stores nothing.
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

            // The output is trimmed of its trailing newline and must be exactly "Error: " followed
            // by the system message for error code 67.
            Assert.Equal("Error: " + new System.ComponentModel.Win32Exception(67).Message, output.Trim());
        }
    
        [Fact]
        public void ServiceControllerApp_ArgumentRules()
        {
            // A fresh folder name that does not exist yet means no service is registered, so
            // -start and -params are rejected in the first group of checks.
            Environment.SetEnvironmentVariable("SCM_DATA_DIR", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            // IsValidArguments is private and static, so it is found and invoked through
            // reflection.
            MethodInfo isValid = typeof(ServiceControllerApp.ServiceAgent).Assembly.GetType("ServiceControllerApp.Program")
                .GetMethod("IsValidArguments", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string[], bool> valid = args => (bool)isValid.Invoke(null, new object[] { args });

            Assert.False(valid(new string[0]));
            Assert.False(valid(new[] { "-start" }));
            Assert.False(valid(new[] { "-stop", "extra" }));
            Assert.False(valid(new[] { "-installpcagent" }));
            // The lowercase switch with no path is rejected, while the mixed-case switch followed
            // by an executable name is accepted.
            Assert.True(valid(new[] { "-InstallPCAgent", "PCAgent.exe" }));
            Assert.False(valid(new[] { "-params", "-sendpcstatus" }));

            string scm = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(scm);
            // Once the service file exists, -start and -params with one to three values are
            // accepted, while -params with none or four values is rejected.
            File.WriteAllLines(Path.Combine(scm, "PCAgentService.service"), new[] { "PCAgent.exe", "Automatic" });
            Environment.SetEnvironmentVariable("SCM_DATA_DIR", scm);
            Assert.True(valid(new[] { "-start" }));
            Assert.True(valid(new[] { "-params", "-sendpcstatus" }));
            Assert.True(valid(new[] { "-params", "a", "b", "c" }));
            Assert.False(valid(new[] { "-params" }));
            Assert.False(valid(new[] { "-params", "a", "b", "c", "d" }));
            // -restart is not an accepted argument, and Main prints a message containing "not
            // correct".
            Assert.Contains("not correct", RunMain(typeof(ServiceControllerApp.ServiceAgent).Assembly, "-restart"));

            // The registered PCAgent.exe is not there, so the service never reaches Running.
            Assert.Contains("Error :", RunMain(typeof(ServiceControllerApp.ServiceAgent).Assembly, "-start"));
            // Main's error paths may leave Environment.ExitCode nonzero; it is reset so the test
            // host's exit code is unaffected.
            Environment.ExitCode = 0;
        }
    }
}
