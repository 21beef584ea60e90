using System.Linq;
using System.ServiceProcess;

namespace ServiceControllerApp
{
    /// <summary>
    /// Service Utility class to hold any common methods needed to deal with service
    /// </summary>
    public class ServiceUtllity
    {
        /// <summary>
        /// Check the given service name alredy exist or not
        /// </summary>
        /// <param name="servicename"></param>
        /// <returns></returns>
        public static bool IsServiceExists(string servicename)
        {
            // Both names are lower-cased, so "pcagentservice" matches "PCAgentService". All
            // services on the machine are listed on each call.
            return ServiceController.GetServices().Any(serviceController => serviceController.ServiceName.ToLower().Equals(servicename.ToLower()));
        }
    }
}
