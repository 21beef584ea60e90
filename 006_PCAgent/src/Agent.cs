/*
 * Starts the disk-data scheduler and the print-log scheduler together and stops them in the same
 * order. AgentController builds a new Agent on each StartService call. StopService uses the Agent
 * from the last start, so calling it before any start throws NullReferenceException.
 */
using PCAgent;

namespace PCAgent
{
    public class Agent
    {
        PCHddScheduler pcHddScheduler;
        PrintLogScheduler printLogScheduler;

        public Agent()
        {
            pcHddScheduler = new PCHddScheduler();
            printLogScheduler = new PrintLogScheduler();
        }

        public void InvokeAgent(string[] args)
        {
            pcHddScheduler.StartScheduler();
            printLogScheduler.StartScheduler();
        }

        public void DisposeAgent()
        {
            pcHddScheduler.StopScheduler();
            printLogScheduler.StopScheduler();
            Dispose();
        }

        public void Dispose()
        {

        }
    }

    public class AgentController
    {
        private Agent agent;

        public void StartService(string[] args)
        {
            agent = new Agent();
            agent.InvokeAgent(args);
        }

        public void StopService()
        {
            agent.DisposeAgent();
        }
    }
}
