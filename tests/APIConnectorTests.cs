/*
 * Exercises the id services and the HTTP client against shared state: the agent key through
 * TestEnv, an ids file under the application data path, and a servicemode.conf beside the client's
 * assembly. For that reason the assembly attribute below turns off parallel test runs.
 */
using APIConnector;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public class APIConnectorTests
    {
        [Fact]
        public void SetValues_StoresTenantAsGivenAndUserAsHash()
        {
            TestEnv.ResetAgentKey(null);
            using (var service = new PCAgentIDService())
            {
                service.SetValues(new[] { "-t", "T1", "-u", "U1" });
                Assert.Equal("T1", service.GetValue("tenant_id"));
                // The tenant is stored exactly as given, while the user is stored as the SHA-256
                // hash of the value passed with -u.
                Assert.Equal(HttpClientUtility.ComputeSha256Hash("U1"), service.GetValue("user_id"));
            }
        }

        [Fact]
        public void JsonIdService_ReadsTheIdsFileUnderApplicationData()
        {
            string file = Path.Combine(HttpClientUtility.GetAppPath(), "Lanvano-Office", "pcagent_ids.json");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The file is deleted in finally so later tests do not read this tenant id.
            File.WriteAllText(file, "{\"tenant_id\":\"T9\"}");
            try
            {
                Assert.Equal("T9", new PCAgentIDJsonService().GetValue("tenant_id"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task PostAsync_DevEndpointReachesGateway()
        {
            // The value taken here is passed to Records below, so the assertions look only at what
            // this request produced.
            int before = TestEnv.ResetAgentKey();
            var client = new BaseHttpClient(AppConfiguration.GetInstance().PCOperational);

            PostModel answer = await client.PostAsync<PostModel>(new UserLogInfo { user_name = "u1", operation_type = "Logon" });

            Assert.Equal(200, answer.StatusCode);
            var record = Assert.Single(TestEnv.Records(before));
            // The record carries operationType "pcoperation" alongside the model's own user_name.
            Assert.Equal("pcoperation", (string)record["operationType"]);
            Assert.Equal("u1", (string)record["user_name"]);
        }

        [Fact]
        public async Task PostAsync_ServiceModeConfAnswers401WithoutSending()
        {
            int before = TestEnv.ResetAgentKey();
            string conf = Path.Combine(Path.GetDirectoryName(typeof(BaseHttpClient).Assembly.Location), "servicemode.conf");
            // An empty servicemode.conf is enough to make the client answer 401 and record
            // nothing. It is deleted in finally so later tests send normally.
            File.WriteAllText(conf, "");
            try
            {
                var client = new BaseHttpClient(AppConfiguration.GetInstance().PCOperational);
                PostModel answer = await client.PostAsync<PostModel>(new UserLogInfo());
                Assert.Equal(401, answer.StatusCode);
                Assert.Empty(TestEnv.Records(before));
            }
            finally
            {
                File.Delete(conf);
            }
        }
    }
}
