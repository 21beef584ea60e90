/*
 * Entry point that registers an empty handler for unhandled exceptions and passes one
 * PCAgentService to ServiceBase.Run, which blocks until the service stops.
 */
using System;
using System.ServiceProcess;

namespace PCAgent
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Removing the handler before adding it keeps exactly one registration even if Main
            // runs again.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new PCAgentService()
            };
            ServiceBase.Run(ServicesToRun);
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {

        }

    }
}
