using System;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;

namespace ServiceControllerApp
{
    /// <summary>
    /// Perform service control operations for a single service.
    /// following operations can be performed:
    /// 1. Start/Stop the service
    /// 2. Restart the service with parameters
    /// 3. Install/Uninstall the service
    /// </summary>
    public class ServiceAgentController : IServiceAgent
    {
        private string serviceName = string.Empty;
               
        /// <summary>
        /// Constructor to service controller class
        /// </summary>
        /// <param name="servicename"></param>
        public ServiceAgentController(string servicename)
        {            
            serviceName = servicename;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        public void StartService()
        {
            using (ServiceAgent serviceAgent = new ServiceAgent(serviceName))
            {
                // States other than Stopped and StopPending, such as a pending start or Paused,
                // are reported as already running.
                if (serviceAgent.IsServiceStopped())
                {
                    serviceAgent.Start();
                    return;
                }
                System.Console.WriteLine($"\n{serviceName} - service is already Running.");
            }
        }

        /// <summary>
        /// Stop the service
        /// </summary>
        public void StopService()
        {
            using (ServiceAgent serviceAgent = new ServiceAgent(serviceName))
            {
                // Only the Running state is stopped; every other state is reported as already
                // stopped.
                if (serviceAgent.IsServiceRunning())
                {
                    serviceAgent.Stop();
                    return;
                }
                System.Console.WriteLine($"\n{serviceName} - service is already stopped.");
            }            
        }

        /// <summary>
        /// Send params to the service
        /// </summary>
        /// <param name="args"></param>
        public void SendParams(string[] args)
        {            
            using (ServiceAgent serviceAgent = new ServiceAgent(serviceName))
            {
                // A running service is stopped first, because the arguments only reach it through
                // a fresh start.
                if (serviceAgent.IsServiceRunning())
                {
                    serviceAgent.Stop();
                }
                serviceAgent.Start(args);
               }

        }

        /// <summary>
        /// Install/Uninstall the service assembly given as the last argument
        /// </summary>
        /// <param name="listArgs"></param>
        public void InstallUnInstallService(string[] listArgs)
        {
            try
            {
                // The last element is taken as the assembly path; an empty array would throw here
                // and be caught below.
                if (System.IO.File.Exists(listArgs[listArgs.Count() - 1]))
                {
                    // The array is passed unchanged, so any option such as "/u" must come before
                    // the path.
                    ManagedInstallerClass.InstallHelper(listArgs);
                }
                else
                {
                    System.Console.WriteLine("Path does not exist");
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Service Installation/Uninstallation error " + ex.ToString());
            }
        }
    }
}
