namespace ServiceControllerApp
{
    /// <summary>
    /// Interface to Agent service contorller
    /// </summary>
   public interface IServiceAgent
    {
        /// <summary>
        /// start the service
        /// </summary>
        void StartService();

        /// <summary>
        /// Stop the service
        /// </summary>
        void StopService();

        /// <summary>
        /// Send Arguments to service
        /// </summary>
        /// <param name="args"></param>
        void SendParams(string[] args);

        /// <summary>
        /// Install/Uninstall Service
        /// </summary>
        /// <param name="listArgs"></param>
        void InstallUnInstallService(string[] listArgs);
    }
}
