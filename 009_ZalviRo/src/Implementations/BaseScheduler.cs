/*
 * Links a scheduler to its post object and to the PCItemsPostController instances it runs, and
 * reports IsScheduled straight from the post object. StartScheduler and StopScheduler are empty
 * here, leaving the behaviour to subclasses.
 */
using System.Collections.Generic;
using ZalviRo.Interface;

namespace ZalviRo.Implementations
{
    public class BaseScheduler : IScheduler
    {
        protected BasePostAsync postAsync;

        /// <summary>
        /// Agent.CleanUpSchedulers reads this to find finished schedulers.
        /// </summary>
        public bool IsScheduled { get { return postAsync.IsScheduled; } }

        protected List<PCItemsPostController> lstClientController = new List<PCItemsPostController>();
        
        public BaseScheduler(BasePostAsync basePostAsync)
        {
            this.postAsync = basePostAsync;
        }

        /// <summary>
        /// Each handler is detached before disposal, so a disposed controller cannot call back into
        /// this scheduler.
        /// </summary>
        public void Dispose()
        {
            foreach (PCItemsPostController clientController in lstClientController)
            {
                clientController.ClientProcessCompletedEvent -= ClientController_ClientProcessCompletedEvent;
                clientController.Dispose();
            }
            lstClientController.Clear();
        }

        public virtual void StartScheduler()
        {

        }

        public virtual void StopScheduler()
        {

        }

        /// <summary>
        /// On completion the controller is detached, disposed and removed from the list by this
        /// handler.
        /// </summary>
        protected void ClientController_ClientProcessCompletedEvent(PCItemsPostController pCStatusClientController)
        {
            pCStatusClientController.ClientProcessCompletedEvent -= ClientController_ClientProcessCompletedEvent;
            pCStatusClientController.Dispose();
            lstClientController.Remove(pCStatusClientController);
        }
    }
}
