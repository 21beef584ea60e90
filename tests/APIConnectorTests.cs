using APIConnector;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    public class APIConnectorTests
    {
        [Fact]
        public void SetValues_StoresTenantAsGivenAndUserAsHash()
        {
            using (var service = new PCAgentIDService())
            {
                service.SetValues(new[] { "-t", "T1", "-u", "U1" });
                Assert.Equal("T1", service.GetValue("tenant_id"));
                Assert.Equal(HttpClientUtility.ComputeSha256Hash("U1"), service.GetValue("user_id"));
            }
            Registry.CurrentUser.DeleteSubKeyTree(HttpClientUtility.GetCurrentUserRegPath(), false);
        }
    }
}
