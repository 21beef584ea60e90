/*
 * Collects the static helpers shared across the connector: status and delay constants, WinINet
 * connection-state checks, SHA-256 hashing and AES decryption, and the registry keys and file
 * paths the agent reads and writes. Most data files live either in the common folder from
 * GetCommonLocationPath or in the per-user folder from GetAppDataPath, named with a prefix plus a
 * yyyyMMdd stamp. The listing methods rely on that naming: they parse the stamp after the last
 * underscore and return only files from days before today, oldest write first. On any failure they
 * return an empty list.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace APIConnector
{
    public class HttpClientUtility
    {

        #region Constant values

        public const int PAUSE_READ_INFO_INTERVAL = 60;
        public const int SUCCESSFULL_STATUS_CODE = 200;
        public const int HDD_SCHEDULE_DELAY = 60;
        public const int HDD_FORCEFULL_DEALY = 1;        
        /// <summary>
        /// BaseHttpClient reports this code when the service-mode file is present.
        /// </summary>
        public const int INVALID_USER = 401;

        #endregion

        #region Check connection is offline or lan

        /// <summary>
        /// The values match the WinINet INTERNET_CONNECTION bits, so several can be set at once and
        /// are tested with bitwise AND.
        /// </summary>
        [Flags]
        private enum InternetConnectionState_e : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, Int32 dwReserved);

        /// <summary>
        /// Reports whether WinINet sets the LAN bit. The flags start at 0, so if the call leaves
        /// them untouched the result is false.
        /// </summary>
        public static bool IsConnectionOffline()
        {
            InternetConnectionState_e flags = 0;
            InternetGetConnectedState(ref flags, 0);            
            return ((flags & InternetConnectionState_e.INTERNET_CONNECTION_LAN) != 0);
        }
        
        /// <summary>
        /// Makes the same query, testing the proxy bit instead. The call's return value is not
        /// checked, so a call that leaves the flags at 0 also yields false.
        /// </summary>
        public static bool IsConnectingThroughProxy()
        {
            InternetConnectionState_e flags = 0;
            InternetGetConnectedState(ref flags, 0);
            return ((flags & InternetConnectionState_e.INTERNET_CONNECTION_PROXY) != 0);
        }

        #endregion

        #region Computing the hash

        /// <summary>
        /// Hashes the UTF-8 bytes of rawData and writes each of the 32 result bytes as two
        /// lowercase hex digits, giving 64 characters; a byte of value 10 becomes "0a". rawData
        /// must not be null, because Encoding.GetBytes throws on null.
        /// </summary>
        public static string ComputeSha256Hash(string rawData)
        {
            StringBuilder sb = new StringBuilder();
            using (SHA256 hash = SHA256Managed.Create())
            {
                Byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                for (Int32 i = 0; i < result.Length; i++)
                {
                    sb.Append(result[i].ToString("x2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty arrays are rejected the same way as null ones, with ArgumentNullException.
        /// Aes.Create defaults to CBC mode with PKCS7 padding, so cipherText must have been
        /// produced that way. A Key that is not 16, 24 or 32 bytes, or an IV that is not 16 bytes,
        /// throws when assigned, and a wrong key usually fails on padding when the stream is read.
        /// The reader decodes the plaintext as UTF-8 unless a byte order mark says otherwise.
        /// </summary>
        public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length == 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length == 0)
                throw new ArgumentNullException("IV");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                    }
                }
            }
            return plaintext;
        }
        #endregion

        #region app conf path

        /// <summary>
        /// Returns the current user's roaming application data folder; PCAgentIDJsonService builds
        /// its JSON file paths under it.
        /// </summary>
        public static string GetAppPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }
        #endregion
        
        #region get registry path
        /// <summary>
        /// Returns a hive-relative key under the Windows services list; the caller picks the root
        /// key.
        /// </summary>
        public static string GetLocalMachineRegPath()
        {
            return @"SYSTEM\CurrentControlSet\Services\PCAgentService";
        }
        
        /// <summary>
        /// AppConfiguration and GetSessionfiles open this path under Registry.CurrentUser through
        /// PCAgentIDService.
        /// </summary>
        public static string GetCurrentUserRegPath()
        {
            return @"Software\Sharp\PCAgent";
        }
        #endregion

        #region Common location
        /// <summary>
        /// Combines CommonApplicationData with two fixed subfolders. The folder is not created
        /// here, so the listing methods that read it return an empty list while it is missing.
        /// </summary>
        public static string GetCommonLocationPath()
        {
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(filepath, "Sharp", "PCAgent");
        }
        #endregion

        #region package json file path

        /// <summary>
        /// Path.Combine keeps the ".." segment as text, so the result points at a Portal folder
        /// beside the assembly's own folder once the path is resolved.
        /// </summary>
        public static string GetPCPortalFilePath()
        {
            var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(path, @"..\Portal\resources\app\package.json");
        }
        #endregion

        #region HDD collector files logic

        public static string GetHDDFilePrefix()
        {
            return "PCHDDSMARTData_";
        }

        /// <summary>
        /// Uses local time with the month and day padded to two digits. A run on the seventh day of
        /// the third month gives the prefix, the year, "0307" and ".json", and the name changes at
        /// local midnight.
        /// </summary>
        public static string GetHDDFilepath()
        {
            DateTime now = DateTime.Now;
            string fileName = $"{GetHDDFilePrefix()}{now.Year}{now.Month:00}{now.Day:00}.json";
            return Path.Combine(GetCommonLocationPath(), fileName);
        }
        #endregion

        #region HDD SMART health status file

        /// <summary>
        /// The file name is fixed, unlike the dated HDD data files, so every call returns the same
        /// path.
        /// </summary>
        public static string GetSmartHddFilePath()
        {
            return Path.Combine(GetCommonLocationPath(), "smarthdd.log");
        }
        #endregion

        #region display files 

        public static string GetDisplayDataFilePrefix()
        {
            return "DISPLAYData_";
        }

        /// <summary>
        /// Returns the full paths of display data files from days before today, oldest last write
        /// first. Regex.IsMatch treats the prefix as an unanchored pattern, so any name that
        /// contains it matches, not only names that start with it.
        /// </summary>
        public static List<string> GetDisplayFilepath()
        {
            List<string> files = new List<string>();
            try
            {
                files = new DirectoryInfo(GetCommonLocationPath()).GetFiles()
                    .Where(file => Regex.IsMatch(file.Name, GetDisplayDataFilePrefix()))
                    .OrderBy(f => f.LastWriteTime).Select(f => f.FullName).ToList();
                // Iterates over a copy because removing items from the list being enumerated would
                // throw InvalidOperationException.
                foreach (string file in new List<string>(files))
                {
                    string sfile = Path.GetFileNameWithoutExtension(file);
                    // The text after the last underscore must be exactly yyyyMMdd. A matching name
                    // with any other ending throws FormatException, and the catch then empties the
                    // whole list rather than skipping that one file.
                    DateTime fileDate = DateTime.ParseExact(
                                            sfile.Substring(sfile.LastIndexOf('_') + 1),
                                            "yyyyMMdd",
                                            System.Globalization.CultureInfo.InvariantCulture);
                    // Files stamped today or later are dropped, so only earlier days remain.
                    if (fileDate.Date >= DateTime.Now.Date)
                    {
                        files.Remove(file);
                    }
                }
            }
            catch
            {
                files.Clear();
            }
            
            return files;
        }

        #endregion

        #region print count log files 

        public static string GetprintcountDataFilePrefix()
        {
            return "PRINTCOUNTLOGData_";
        }

        /// <summary>
        /// Applies the same filtering as GetDisplayFilepath to the print count prefix: names
        /// containing the prefix, ordered by last write, today and later removed, and an empty list
        /// on any error.
        /// </summary>
        public static List<string> GetPrintcountFilepath()
        {
            List<string> files = new List<string>();
            try
            {
                files = new DirectoryInfo(GetCommonLocationPath()).GetFiles()
                    .Where(file => Regex.IsMatch(file.Name, GetprintcountDataFilePrefix()))
                    .OrderBy(f => f.LastWriteTime).Select(f => f.FullName).ToList();
                foreach (string file in new List<string>(files))
                {
                    string sfile = Path.GetFileNameWithoutExtension(file);
                    DateTime fileDate = DateTime.ParseExact(
                                            sfile.Substring(sfile.LastIndexOf('_') + 1),
                                            "yyyyMMdd",
                                            System.Globalization.CultureInfo.InvariantCulture);
                    if (fileDate.Date >= DateTime.Now.Date)
                    {
                        files.Remove(file);
                    }
                }
            }
            catch
            {
                files.Clear();
            }
            
            return files;
        }

        #endregion

        #region get autologon reg path

        public static string GetAutoLogonRegPath()
        {
            return @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        }
        #endregion

        #region LocalMachine
        public static  string GetWindowsUpdateLocationPath()
        {
            return @"Software\Policies\Microsoft\Windows\WindowsUpdate\AU";
        }

        /// <summary>
        /// The two keys list application uninstall entries; the WOW6432Node key holds the 32-bit
        /// registrations on 64-bit Windows.
        /// </summary>
        public static List<string> GetWindowsInstallerPath()
        {
            return new List<string>()
            {
               @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
               , @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };
        }
        #endregion

        #region wait
        /// <summary>
        /// Converts both arguments to milliseconds and blocks the calling thread once for the
        /// total; (1, 30) sleeps 60000 + 30000 = 90000 ms. The int product wraps above about 35791
        /// minutes.
        /// </summary>
        public static void WaitToExit(int minutes, int seconds)
        {
            seconds = seconds * 1000;
            minutes = minutes * 1000 * 60;
            Thread.Sleep(minutes + seconds);
        }
        #endregion

        #region service mode
        /// <summary>
        /// Looks for the file beside the executing assembly, not in the common folder.
        /// BaseHttpClient.PostAsync skips posting while the file exists.
        /// </summary>
        public static bool IsServiceModeConfExists()
        {
          string confPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
              "servicemode.conf");
          return File.Exists(confPath);
        }   
        
        /// <summary>
        /// Only builds the path; it does not check that the file exists.
        /// </summary>
        public static string GetServiceModeCommonLocation()
        {
            return Path.Combine(GetCommonLocationPath(),
              "servicemode.enabled");
        }
        #endregion


        #region device info json file path
        /// <summary>
        /// Joins roaming application data with a fixed subfolder and file name; the folder is not
        /// created here.
        /// </summary>
        public static string GetDevicelistpath()
        {
            string deviceinfoPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return $@"{deviceinfoPath}\lanvano-office\deviceinfo.json";
        }
        #endregion

        #region PCAgentLogger

        public static string GetSessionFilePrefix()
        {
            return "sessionlogger_";
        }

        public static string GetPollingFilePrefix()
        {
            return "polling_";
        }

        /// <summary>
        /// The day offset is relative to today, so -1 gives yesterday's session file; the PCAgent
        /// folder is created when missing.
        /// </summary>
        public static string GetSessionloggerpath(int day = 0)
        {
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                , "PCAgent")))
            {
                Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                , "PCAgent"));
            }
            DateTime logDay = DateTime.Now.AddDays(day);
            // The month and day are padded to two digits, so the name reads prefix, then yyyyMMdd,
            // then .json. GetSessionfilteredfiles and GetSessionfiles parse that stamp back.
            string filename = string.Format("{0}{1}{2:00}{3:00}.json", GetSessionFilePrefix(), logDay.Year, logDay.Month, logDay.Day);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                , "PCAgent", 
                filename);
        }

        /// <summary>
        /// With no argument the polling file is dated today. Given a session file name or path, the
        /// stamp after its last underscore is reused, so the session file for a given day maps to
        /// the polling file for that day in the common folder. A name whose stamp is not yyyyMMdd
        /// throws FormatException to the caller.
        /// </summary>
        public static string GetPollingloggerpath(string sessionfName = "")
        {
            DateTime pollingDay = DateTime.Now;
            if (!string.IsNullOrEmpty(sessionfName))
            {
                sessionfName = Path.GetFileNameWithoutExtension(sessionfName);
                pollingDay = DateTime.ParseExact(
                                                      sessionfName.Substring(sessionfName.LastIndexOf('_') + 1),
                                                      "yyyyMMdd",
                                                      System.Globalization.CultureInfo.InvariantCulture);

            }
            string filename = $"{GetPollingFilePrefix()}{pollingDay.Year}{pollingDay.Month:00}{pollingDay.Day:00}.json";
            return Path.Combine(GetCommonLocationPath(), filename);
        }
        /// <summary>
        /// The folder GetSessionloggerpath writes the session logs into.
        /// </summary>
        public static string GetAppDataPath()
        {
            string filepath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(filepath, "PCAgent");
        }
        /// <summary>
        /// Applies the same before-today filtering as GetDisplayFilepath to session log files in
        /// the per-user folder. A missing folder or a bad stamp gives an empty list.
        /// </summary>
        public static List<string> GetSessionfilteredfiles()
        {

            List<string> files = new List<string>();
            try
            {
                files = new DirectoryInfo(GetAppDataPath()).GetFiles()
                .Where(file => Regex.IsMatch(file.Name, GetSessionFilePrefix()))
                        .OrderBy(f => f.LastWriteTime).Select(f => f.FullName).ToList();


                foreach (string file in new List<string>(files))
                {
                    string sfile = Path.GetFileNameWithoutExtension(file);
                    DateTime fileDate = DateTime.ParseExact(
                        sfile.Substring(sfile.LastIndexOf('_') + 1),
                        "yyyyMMdd",
                        System.Globalization.CultureInfo.InvariantCulture);

                    if (fileDate.Date >= DateTime.Now.Date)
                    {
                        files.Remove(file);
                    }


                }
            }
            catch(Exception ex)
            {
                files.Clear();
            }
            return files;
        }

        /// <summary>
        /// Returns the session log files not yet covered by the last synced time stored in the
        /// registry value sessionchange_updated, oldest write first; any exception empties the
        /// result.
        /// </summary>
        public static List<string> GetSessionfiles()
        {
            
            List<string> files = new List<string>();
            try
            {
                PostMessageUpdated pollingSynced = null;
                files = new DirectoryInfo(GetAppDataPath()).GetFiles()
                .Where(file => Regex.IsMatch(file.Name, GetSessionFilePrefix()))
                        .OrderBy(f => f.LastWriteTime).Select(f => f.FullName).ToList();

                using (PCAgentIDService idService = new PCAgentIDService(
                   Registry.CurrentUser,
                  GetCurrentUserRegPath()))
                {
                    // The stored value is JSON for PostMessageUpdated. If deserializing yields
                    // null, an empty instance with a default LoggedTime is used, so only the
                    // today-or-later rule below applies.
                    pollingSynced = NuGetJsonConverter.DeserializeJsonstring<PostMessageUpdated>(
                                        idService.GetValue(PCAgentIDType.sessionchange_updated.ToString()).ToString());
                    pollingSynced = pollingSynced == null ?
                                        new PostMessageUpdated() : pollingSynced;
                }
                
                
                foreach (string file in new List<string>(files))
                {
                    string sfile = Path.GetFileNameWithoutExtension(file);
                    DateTime fileDate = DateTime.ParseExact(
                        sfile.Substring(sfile.LastIndexOf('_') + 1),
                        "yyyyMMdd",
                        System.Globalization.CultureInfo.InvariantCulture);
                    // Setting the file date to 23:59:59 means the last clause matches only when
                    // the synced time is exactly the end of that day.
                    fileDate = new DateTime(fileDate.Year, fileDate.Month, fileDate.Day, 23, 59, 59);
                    // && binds tighter than ||, so a file is dropped when it is dated today or
                    // later, when LoggedTime is set and falls on a later day, or when LoggedTime
                    // is set on the same day at 23:59:59. With LoggedTime at 10:00 on day D, files
                    // before D are dropped and D's file is kept; with LoggedTime at 23:59:59 on D,
                    // D's file is dropped too.
                    if (DateTime.Now.Date <= fileDate.Date || new DateTime() != pollingSynced.LoggedTime
                        && pollingSynced.LoggedTime.Date > fileDate.Date
                        || new DateTime() != pollingSynced.LoggedTime
                        && pollingSynced.LoggedTime.Date == fileDate.Date
                        && pollingSynced.LoggedTime.TimeOfDay == fileDate.TimeOfDay)
                    {
                        files.Remove(file);
                    }


                }
            }
            catch (Exception ex)
            {
                files.Clear();
            }
            return files;
        }
        #endregion
        #region os-info/osplatform.json file path
        /// <summary>
        /// The JSON file sits beside the executing assembly.
        /// </summary>
        public static string GetOSPlatformfilepath()
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "os_info.json");
        }
        #endregion

        #region get cpu name registry path
        /// <summary>
        /// The 0 subkey is the first logical processor's entry, and this key lives under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string GetCPUNameLocationPath()
        {
            return @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";
        }
        #endregion
    }
}
