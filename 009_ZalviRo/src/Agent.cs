/*
 * Keeps one shared list of running schedulers and builds them from switch-style arguments or from
 * session events. InvokeAgent and UploadPCItems turn each known switch into a scheduler. Each
 * scheduler wraps a post object around an item source and is added to the list and started.
 * UploadUserLogStatus does the same for a single user operation event. After each batch,
 * CleanUpSchedulers stops and drops every scheduler whose IsScheduled has turned false, while
 * Dispose stops and drops all of them.
 */
using APIConnector;
using PCInformation;
using PCInformation.implementations;
using ZalviRo.Implementations;
using ZalviRo.Interface;
using System;
using System.Collections.Generic;

namespace ZalviRo
{
    public class Agent : IDisposable
    {
        /// <summary>
        /// Created lazily by GetInstance. The tray application and the session-notification window
        /// both reach the agent through it, so they share one scheduler list.
        /// </summary>
        private static Agent appAgent;
        /// <summary>
        /// Holds the schedulers still running; entries leave only through CleanUpSchedulers or
        /// Dispose.
        /// </summary>
        private List<IScheduler> lstSchedulers;

        public static Agent GetInstance()
        {
            if (appAgent == null)
            {
                appAgent = new Agent();
            }
            return appAgent;
        }

        public Agent()
        {
            lstSchedulers = new List<IScheduler>();
        }

        public void InvokeAgent(string[] args, bool isActive)
        {
            // With no arguments nothing new is started, but finished schedulers are still cleaned
            // up.
            if (args.Length != 0)
            {
                UploadPCItems(args, isActive);
            }
            CleanUpSchedulers();
        }

        public void DisposeAgent()
        {
            Dispose();
        }

        public void UploadPCItems(string[] args, bool isActive)
        {
            // Any exception silently ends the whole loop, so later switches in the same call are
            // not handled; schedulers already started keep running and stay listed.
            try
            {
                foreach (string argument in args)
                {
                    IScheduler scheduler = null;
                    // Matching is exact and case-sensitive, so unknown switches are skipped. A
                    // repeated switch starts a second scheduler of the same kind.
                    switch (argument)
                    {
                        case "-sendpcstatus":
                            scheduler = new PCStatusSheduler(new PCStatusPostAsync(new PCItemsInfo(), isActive));
                            break;
                        case "-senddisplaystatus":
                            scheduler = new PCDisplayScheduler(new PCDisplayPostAync(new DisplayItemsInfo(), isActive));
                            break;
                        case "-sendprintcountstatus":
                            scheduler = new PCPrintcountScheduler(new PCPrintcountPostAsync(new PrintCountItemsInfo(), isActive));
                            break;
                        case "-sessionChange":
                            scheduler = new PCSessionChangeScheduler(new PCSessionChangePostAsync(new SessionLogCompute(), isActive));
                            break;
                    }
                    // The scheduler is added before it starts, so one whose start throws is still
                    // listed for Dispose to stop.
                    if (scheduler != null)
                    {
                        lstSchedulers.Add(scheduler);
                        scheduler.StartScheduler();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void UploadUserLogStatus(string eventType, string sessionlogType)
        {
            try
            {
                // The user name goes through HttpClientUtility.ComputeSha256Hash before it is
                // placed in the posted record.
                IScheduler operationScheduler = new PCOperationScheduler(new PCOperationPostAsync(new UserLogInfo() { operation_type = eventType, user_name = HttpClientUtility.ComputeSha256Hash(Environment.UserName) }));
                lstSchedulers.Add(operationScheduler);
                operationScheduler.StartScheduler();
                SessionLogger.Log(sessionlogType);
                // Also drops earlier schedulers that have finished, so the list does not keep
                // growing with every lock or unlock event.
                CleanUpSchedulers();
            }
            catch (Exception)
            {
            }
        }

        public IScheduler GetPCOperationLogOffScheduler(string reasonSessionEnding)
        {
            // The scheduler is returned without being listed or started, so the caller owns it and
            // must drive the post itself, as App.OnSessionEnding does after disposing the agent.
            return new PCOperationScheduler(new PCOperationPostAsync(new UserLogInfo() { operation_type = reasonSessionEnding, user_name = HttpClientUtility.ComputeSha256Hash(Environment.UserName) }));
        }

        public void Dispose()
        {
            foreach (IScheduler scheduler in lstSchedulers)
            {
                scheduler.StopScheduler();
            }
            lstSchedulers.Clear();
        }

        private void CleanUpSchedulers()
        {
            // Finished schedulers are gathered first because removing from lstSchedulers inside
            // its own foreach would throw InvalidOperationException.
            List<IScheduler> completedSchedulers = new List<IScheduler>();
            foreach (IScheduler scheduler in lstSchedulers)
            {
                if (!scheduler.IsScheduled)
                {
                    completedSchedulers.Add(scheduler);
                }
            }
            foreach (IScheduler scheduler in completedSchedulers)
            {
                scheduler.StopScheduler();
                lstSchedulers.Remove(scheduler);
            }
        }
    }
}
