/*
 * Start and stop control for a scheduler, plus its scheduled state.
 */
namespace ZalviRo.Interface
{
    public interface IScheduler
    {
        bool IsScheduled { get; }
        void StartScheduler();
        void StopScheduler();
    }
}
