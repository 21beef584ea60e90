/*
 * Windows service host that creates an AgentController and starts it, then starts the polling
 * logger. OnStop stops that same controller. On a user logon it calls StartScheduler on a
 * PcHddLogger and then on a PcPrintLogScheduler, each inside a using block, so each is disposed
 * straight after its start call. OnStartDebug is public and repeats the controller start without
 * the polling logger.
 */
using System.ServiceProcess;

namespace PCAgent
{
    public class PCAgentService : ServiceBase
    {
        AgentController agentController;

        private System.ComponentModel.IContainer components = null;

        public PCAgentService()
        {
            InitializeComponent();

            // The service manager calls OnSessionChange only when this flag is set, so without it
            // the logon handling below would never run.
            CanHandleSessionChangeEvent = true;
        }

        public void OnStartDebug(string[] args)
        {
            agentController = new AgentController();
            agentController.StartService(args);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                agentController = new AgentController();
                agentController.StartService(args);
                Implementations.PollingLogger.StartLogging();
            }
            catch (System.Exception ex)
            {
                // Rethrown so the service reports the failed start instead of running idle.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                agentController.StopService();
            }
            catch (System.Exception ex)
            {

            }
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            try
            {
                // Only SessionLogon is handled; any other reason leaves the switch with no action.
                switch (changeDescription.Reason)
                {
                    case SessionChangeReason.SessionLogon:
                        using (PcHddLogger pcHddLogger = new PcHddLogger())
                        {
                            pcHddLogger.StartScheduler();

                        }

                        // PcPrintLogScheduler.StartScheduler reads missing days right away without
                        // arming the daily delay, and its Dispose calls StopScheduler.
                        using (PcPrintLogScheduler printLogScheduler = new PcPrintLogScheduler())
                        {
                            printLogScheduler.StartScheduler();
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Rethrown so the failure is reported for the session change.
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
