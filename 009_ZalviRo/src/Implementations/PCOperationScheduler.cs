/*
 * Sends the operation record once. StartScheduler hands the post object to a PCItemsPostController
 * and sets no timer, while PostAsyncSignOffData awaits PostAsync directly and routes the result to
 * the OK or error handler.
 */
using APIConnector;
using System;

namespace ZalviRo.Implementations
{
    public class PCOperationScheduler : BaseScheduler
    {
        public PCOperationScheduler(BasePostAsync basePostAsync) : base(basePostAsync) { }
        public override void StartScheduler()
        {
            var clientController = new PCItemsPostController(postAsync);
            clientController.ClientProcessCompletedEvent += ClientController_ClientProcessCompletedEvent;
            lstClientController.Add(clientController);
            clientController.PostPCItems();
        }

        public override void StopScheduler()
        {
            Dispose();
        }

        /// <summary>
        /// async void, so callers cannot await it. Every exception is caught here and only turns
        /// scheduling off.
        /// </summary>
        public async void PostAsyncSignOffData()
        {
            try
            {
                PostModel responseMdl = await postAsync.PostAsync();
                if (HttpClientUtility.SUCCESSFULL_STATUS_CODE == responseMdl.StatusCode)
                {
                    postAsync.LogStatusCodeOKMessage(responseMdl);
                    return;
                }
                postAsync.LogStatusCodeErrorMessage(responseMdl);
                // IsScheduled is forced off after the error handler, whatever value the handler
                // set.
                postAsync.IsScheduled = false;

            }
            catch
            {
                postAsync.IsScheduled = false;
            }
        }
    }
}
