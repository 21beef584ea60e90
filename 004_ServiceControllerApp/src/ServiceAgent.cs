using System;
using System.ServiceProcess;

namespace ServiceControllerApp
{
    /// <summary>
    /// A Reusable ServiceAgent object.
    /// ServiceAgent is responsible for starting, stopping and querying the status of a windows service.
    /// </summary>
    public class ServiceAgent : System.IDisposable
    {    
        private System.ServiceProcess.ServiceController serviceCtlr;
        /// <summary>
        /// How long a start or stop is waited for: the service control manager's own default
        /// timeout for a service to answer.
        /// </summary>
        private static readonly TimeSpan statusTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="servicename">Name of the service.</param>
        public ServiceAgent(string servicename)
        {
            // The controller is bound by name only; an unknown name is not detected until its
            // status is read or it is started.
            serviceCtlr = new ServiceController(servicename);         
        }

        /// <summary>
        /// Start the windows service
        /// </summary>
        public void Start()
        {
            try
            {                
                // A stop still in progress is waited out first, since a service can only be
                // started once it is Stopped.
                serviceCtlr.WaitForStatus(ServiceControllerStatus.Stopped, statusTimeout);
                serviceCtlr.Start();
                // A service that does not reach Running in time ends the wait with an error.
                serviceCtlr.WaitForStatus(ServiceControllerStatus.Running, statusTimeout);
                System.Console.WriteLine($"{serviceCtlr.ServiceName} - service started successfully");
            }
            catch (System.SystemException ex)
            {
                System.Console.WriteLine($"Error : {ex.Message}\n{ex.StackTrace}");
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Start the windows service with the given arguments
        /// </summary>
        public void Start(string[] args)
        {
            try
            {                
                serviceCtlr.WaitForStatus(ServiceControllerStatus.Stopped, statusTimeout);
                serviceCtlr.Start(args);
                // The arguments are passed to the service's start call; the wait and error
                // handling are the same as for a plain start.
                serviceCtlr.WaitForStatus(ServiceControllerStatus.Running, statusTimeout);
                System.Console.WriteLine($"{serviceCtlr.ServiceName} - service started successfully");
            }
            catch (System.SystemException ex)
            {
                System.Console.WriteLine($"Error : {ex.Message}\n{ex.StackTrace}");
                Environment.ExitCode = 1;
            }
        }

        
        /// <summary>
        /// Stop the windows service
        /// </summary>
        public void Stop()
        {
            try
            {
                serviceCtlr.Stop();
                // This waits with no timeout until the service reports Stopped.
                serviceCtlr.WaitForStatus(ServiceControllerStatus.Stopped);
                System.Console.WriteLine($"{serviceCtlr.ServiceName} - service stopped successfully");
            }
            catch (System.SystemException ex)
            {
                System.Console.WriteLine($"Error : {ex.Message}\n{ex.StackTrace}");
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Whether service is running or not
        /// </summary>
        /// <returns></returns>
        public bool IsServiceRunning()
        {
            // Any pending or paused state counts as not running.
            return System.ServiceProcess.ServiceControllerStatus.Running == serviceCtlr.Status;
        }

        /// <summary>
        /// Whether service is Stopped or Not
        /// </summary>
        /// <returns></returns>
        public bool IsServiceStopped()
        {
            // StopPending also counts as stopped, so StartService may call Start while a stop is
            // still in progress.
            return System.ServiceProcess.ServiceControllerStatus.Stopped == serviceCtlr.Status ||
                   System.ServiceProcess.ServiceControllerStatus.StopPending == serviceCtlr.Status;
        }

        /// <summary>
        /// Releases the underlying service controller.
        /// </summary>
        public void Dispose()
        {           
            serviceCtlr.Dispose();            
            // After Dispose the field is null, so this instance cannot be used again.
            serviceCtlr = null;
        }
    }
}
