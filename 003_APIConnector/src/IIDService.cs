namespace APIConnector
{
    public interface IIDService
    {
        /// <summary>
        /// Get the Value based on keyName
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        object GetValue(string keyName);

        /// <summary>
        /// Set the keyValue based on keyName
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        void SetValue(string keyName, string keyValue);
        /// <summary>
        /// basde on key nmae fetch and restre it in registry
        /// </summary>
        /// <param name="keyargs"></param>
        void SetValues(string[] keyargs);

        /// <summary>
        /// key exists in registry aleady
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        bool IsKeyExists(string keyName);
    }

    /// <summary>
    /// Each value is the character used as a command-line flag, and each name is the registry value
    /// name, so renaming a member changes where its data is stored.
    /// </summary>
    public enum PCAgentIDType
    {
        tenant_id = 't',
        user_id = 'u',
        pcstatuslog_updated = 'l',
        displaylog_updated = 'd',
        printcountlog_updated = 'p',
        sessionchange_updated = 's',
        printcountlogs_read = 'r'
    }

    public enum PCAgentOperationType
    {
        PCAgent_Ids,
        PCAgent_LastLogStatus,
        None
    }
}
