using Microsoft.Win32;
using System;

namespace APIConnector
{
    /// <summary>
    /// Service class to manage PCAgent related store and retrieve data from local system
    /// </summary>
    public class PCAgentIDService : IIDService, IDisposable
    {
         /// <summary>
         /// Hive that every lookup below is relative to; each constructor sets it, and only
         /// SearchKey checks it for null.
         /// </summary>
         RegistryKey registryHiveType;
        /// <summary>
        /// True when this instance opened registryHiveType itself and so closes it on Dispose.
        /// </summary>
        private bool ownsHive;
        public string serviceInstalledRegistryPath = string.Empty;
        public PCAgentIDService()
        {
            registryHiveType = Registry.CurrentUser;
            serviceInstalledRegistryPath = HttpClientUtility.GetCurrentUserRegPath();
        }
        public PCAgentIDService(RegistryKey registryHive, string baseKey)
        {
            registryHiveType = registryHive;
            serviceInstalledRegistryPath = baseKey;
        }
        /// <summary>
        /// Opens the hive in the view matching the OS bitness, so a 32-bit process on 64-bit
        /// Windows reads the 64-bit keys rather than the redirected 32-bit ones.
        /// </summary>
        public PCAgentIDService(RegistryHive registryHive, string baseKey)
        {
            //if OS is x64, RegistryView.Registry64 else RegistryView.Registry32
            var registryView = RegistryView.Registry32;
            if (Environment.Is64BitOperatingSystem)
            {
                registryView = RegistryView.Registry64;
            }
            registryHiveType = RegistryKey.OpenBaseKey(registryHive, registryView);
            ownsHive = true;
            serviceInstalledRegistryPath = baseKey;
        }
        /// <summary>
        /// Here the hive itself is the subkey under LocalMachine; OpenSubKey returns null when the
        /// key is absent, which SearchKey checks before enumerating.
        /// </summary>
        public PCAgentIDService(string baseKey)
        {
            serviceInstalledRegistryPath = baseKey;
            registryHiveType = Registry.LocalMachine.OpenSubKey(baseKey);
            ownsHive = true;
        }
        /// <summary>
        /// check weather  subkey exists already availbale if not create SubKey
        /// </summary>
        /// <param name="subKey"></param>
        private void CreateSubKey(string subKey)
        {
            // Creates the whole base path with write access; the returned handle is only used to
            // confirm creation and is then closed.
            using (var registryKey = registryHiveType.CreateSubKey(serviceInstalledRegistryPath, true))
            {
                if (registryKey != null)
                {
                    registryKey.Close();
                }
            }
        }
        /// <summary>
        /// Get the Value based on keyName from registryHive
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public object GetValue(string keyName)
        {
            string keyvalue = string.Empty;
            using (RegistryKey registryKey = registryHiveType.OpenSubKey(serviceInstalledRegistryPath, false))
            {
                if (registryKey != null)
                {
                    var obj = registryKey.GetValue(keyName);
                    keyvalue = obj != null ? obj.ToString() : string.Empty;
                }
            }
            return keyvalue;
        }
        /// <summary>
        /// Set the keyValue based on keyName from registryHive
        /// </summary>
        /// <param name="keyName"></param>
        /// <param name="keyValue"></param>
        public void SetValue(string keyName, string keyValue)
        {
            // The base key must exist first, because OpenSubKey returns null for a missing key and
            // the writable open below would have nothing to write to.
            if (!IsbaseKeyExists())
            {
                CreateSubKey(serviceInstalledRegistryPath);
            }
            using (RegistryKey registryKey = registryHiveType.OpenSubKey(serviceInstalledRegistryPath, true))
            {
                // Only user_id values are stored hashed; every other name is stored as given.
                keyValue = ComputeForSHA256(keyName, keyValue);
                registryKey.SetValue(keyName, keyValue, RegistryValueKind.ExpandString);
            }
        }
        
        /// <summary>
        /// store the TenantID , PCAgentID into Registry
        /// </summary>
        /// <param name="args"></param>
        
        public void SetValues(string[] args)
        {
            // Arguments are read as flag/value pairs, e.g. "-t", "T1", "-u", "U1"; the index is
            // advanced past each value that was consumed.
            for (int i = 0; i < args.Length; i++)
            {
                // After the dashes are stripped, Char.Parse needs exactly one character, so a flag
                // such as "-tenant" throws FormatException.
                string keyType = GetPCAgentIDType(args[i].TrimStart('-'));
                if (!string.IsNullOrEmpty(keyType) && i + 1 < args.Length)
                {
                    SetValue(keyType.ToString(), args[++i]);
                }
            }
        }
        private string ComputeForSHA256(string keyName, string keyValue)
        {
            string hashValue = keyValue;
            PCAgentIDType keyType;
            // if enum convertible then no need to hash the value (user id ), else hash it for user id only.
            Enum.TryParse(keyName, out keyType);
            if (keyType == PCAgentIDType.user_id)
            {
                hashValue = HttpClientUtility.ComputeSha256Hash(keyValue);
            }
            return hashValue;
        }
        /// <summary>
        /// get enum from input string 
        /// </summary>
        /// <param name="keyType"></param>
        /// <returns></returns>

        private string GetPCAgentIDType( string keyType)
        {
            // Enum.GetName returns null for a letter with no member, and SetValues then skips that
            // argument without consuming a value.
            return Enum.GetName(typeof(PCAgentIDType), (Char.Parse(keyType)));
        }
        /// <summary>
        /// True only when the value is present in the base key; a stored empty string still counts
        /// as present.
        /// </summary>
        public bool IsKeyExists(string keyName)
        {
            bool isKeyExists = false;
            using (RegistryKey registryKey = registryHiveType.OpenSubKey(serviceInstalledRegistryPath, false))
            {
                if (registryKey != null)
                {
                    object obj = registryKey.GetValue(keyName);
                    isKeyExists = obj != null;
                }
            }
            return isKeyExists;
        }
        /// <summary>
        /// Verify whether base key exits or not
        /// </summary>
        /// <returns></returns>
        private bool IsbaseKeyExists()
        {
            bool isKeyExists = false;
            using (RegistryKey registryKey = registryHiveType.OpenSubKey(serviceInstalledRegistryPath))
            {
                isKeyExists = registryKey != null;
            }
            return isKeyExists;
        }

        /// <summary>
        /// Closes the key this instance opened itself, then drops the reference; a hive handed in
        /// by the caller stays open.
        /// </summary>
        public void Dispose()
        {
            if (ownsHive)
            {
                registryHiveType?.Close();
            }
            registryHiveType = null;
        }

        /// <summary>
        /// search key value - get value from key and search particular key's searched value is available or not
        /// </summary>
        /// <returns> key value</returns>
        public string SearchKey(string searchKey,
                             string searchkeyName = "DisplayName",
                             string getkeyName = "DisplayVersion")
        {
            string keyValue = string.Empty;
            if (registryHiveType == null) return keyValue;
            // Search for instance of installed application  
            foreach (string sk in registryHiveType.GetSubKeyNames())
            { 
                using (RegistryKey databaseNameKey = registryHiveType.OpenSubKey(sk))
                {
                    try
                    {
                        if (databaseNameKey.GetValue(searchkeyName).ToString().Trim().Equals(searchKey))
                        {
                            keyValue = databaseNameKey.GetValue(getkeyName).ToString();
                        }
                    }
                    catch { continue; }
                    if (!string.IsNullOrEmpty(keyValue)) break;
                }
            }
            return keyValue;
        }
    }
}
