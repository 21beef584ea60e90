/*
 * Contract for one kind of posted data: report whether today's post already happened, check
 * readiness, build and send the payload, and record success or failure. A call to PostAsync with
 * no arguments binds to the parameterless overload.
 */
using APIConnector;
using ZalviRo.Implementations;
using System;
using System.Threading.Tasks;

namespace ZalviRo.Interface
{
    /// <summary>
    /// Data to be processed and posted to the server
    /// </summary>
    public interface IPostAsync
    {
        bool IsScheduled { get; set; }
        bool IsPCLogPosted();
        Task<PostModel> PostAsync();
        Task<PostModel> PostAsync(bool ismaxTrialPosted = false);
        Object GetPostDataObject();
        void LogStatusCodeErrorMessage(PostModel responseMdl);
        void LogStatusCodeOKMessage(PostModel responseMdl);
        PostLogValidateState GetPostState();
    }
}
