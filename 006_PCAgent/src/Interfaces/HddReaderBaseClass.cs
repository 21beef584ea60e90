namespace PCAgent.Interfaces
{
    /// <summary>
    /// A reader that writes or completes today's SMART file; PCHddScheduler creates every concrete
    /// one of this assembly.
    /// </summary>
    public abstract class HddReaderBaseClass
    {
        public abstract void LogHddInformation();

        public virtual void Dispose()
        {
        }
    }
}
