/*
 * Console helper that takes a single argument and writes its result to standard output without a
 * trailing newline. The "teleoffice" argument prints the command registered under the TeleOffice
 * shell-open key. The "sharpdesk" argument finds the Sharpdesk install folder, launches
 * sharpdesk.exe from it and prints the folder. A MAC-address request prints the address of the
 * first network interface that is up. A Base64 JSON argument stores PCAgent tenant, user and
 * endpoint values under HKCU, and "--uninstall" removes them. Any other argument list falls back
 * to the TeleOffice check, and caught exceptions are printed to the same output.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Linq;
using static Codeplex.Data.DynamicJson;

namespace checkregistory
{
    class Program
    {
        /// <summary>
        /// モードありの場合: Software\Classes\TeleOffice\shell\open\command\（HKCU or HKLM）
        /// </summary>
        const String teleoffice = "Software\\Classes\\TeleOffice\\shell\\open\\command\\";
        /// <summary>
        /// Path read on 32-bit Windows; a 64-bit OS uses the WOW6432Node variant below it.
        /// </summary>
        const String sharpdesk32 = "SOFTWARE\\FenlaBex\\Sharpdesk";
        const String sharpdesk64 = "SOFTWARE\\WOW6432Node\\FenlaBex\\Sharpdesk"; //64bit
        const String PCAgent = "SOFTWARE\\Sharp\\PCAgent";
        /// <summary>
        /// Registry value holding the Sharpdesk install directory, not the executable itself.
        /// </summary>
        const String sharpdesk_value = "InstalledLocation";

        static void Main(string[] args)
        {
            try
            {
                // Each branch needs exactly one argument; zero or several arguments reach the
                // final else.
                if (args.Length == 1 && args[0] == "teleoffice")
                {
                    Console.Write(check_teleoffice());
                }
                else if (args.Length == 1 && args[0] == "sharpdesk")
                {
                    Console.Write(check_sharpdesk());
                }
                else if (args.Length == 1 && args[0].Contains("MACAddress"))
                {
                    Console.Write(get_MACAddress());
                }
                else if (args.Length == 1 && args[0].Contains("ipc_message_PCAgent"))
                {
                    MyBase64str mbs = new MyBase64str("UTF-8"); //utf-8指定
                    // Everything after the 19-character marker is Base64 of UTF-8 JSON carrying
                    // tenantID, userID and endpoint, for example "ipc_message_PCAgent" followed by
                    // eyJ0ZW5hbnRJRCI6... Invalid Base64 throws FormatException, which the outer
                    // catch prints.
                    dynamic ipcMessage = Codeplex.Data.DynamicJson.Parse(mbs.Decode(args[0].Substring("ipc_message_PCAgent".Length)));
                    String tenantId = ipcMessage.tenantID;
                    String userId = ipcMessage.userID;
                    String endpoint = ipcMessage.endpoint;
                    set_PCAgent(tenantId, userId, endpoint);
                }
                else if (args.Length == 1 && args[0] == "--uninstall")
                {
                    Delete_PCAgent_RegistryValue();
                }
                else
                {
                    /// 引数がワンオプションではない場合はモードチェック
                    Console.Write(check_teleoffice());
                }
            }
            catch (Exception ex)
            {
                // The exception text is written where the result would normally appear, so a
                // caller reading standard output gets it in place of a value.
                Console.Write(ex);
            }
        }

        /// <summary>
        /// Sharpdeskの存在チェック
        /// </summary>
        /// <returns></returns>
        static string check_sharpdesk()
        {
            try
            {
                RegistryKey registryKey = null;
                // The choice depends on the OS bitness, not on the bitness of this process.
                if (Environment.Is64BitOperatingSystem)
                {
                    registryKey = Registry.LocalMachine.OpenSubKey(sharpdesk64); //レジストリ探索
                }
                else
                {
                    registryKey = Registry.LocalMachine.OpenSubKey(sharpdesk32);
                }
                if (registryKey == null)
                {
                    return "";
                }
                else
                {
                    // The cast throws if the value is not a string; the catch below then returns
                    // "".
                    String exepath = (String)registryKey.GetValue(sharpdesk_value);
                    if (exepath != null && exepath.Length > 0)
                    {
                        // The folder is returned only after the launch call succeeds; if starting
                        // the executable throws, the exception is printed and "" is returned.
                        Process.Start(System.IO.Path.Combine(exepath, "sharpdesk.exe"));
                        return exepath;
                    }
                    else
                    {
                        return "";
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex);
                return "";
            }
        }

        /// <summary>
        /// TeleOfficeの存在チェック
        /// </summary>
        /// <returns></returns>
        static string check_teleoffice()
        {
            try
            {
                using RegistryKey registryKeyCU = Registry.CurrentUser.OpenSubKey(teleoffice);
                using RegistryKey registryKeyLM = Registry.LocalMachine.OpenSubKey(teleoffice);
                // The HKCU key wins whenever it exists, even if its default value is empty; HKLM
                // is read only when HKCU has no key. GetValue("") reads the key's default value,
                // which can be null and then prints nothing.
                if (registryKeyCU != null)
                {
                    return (String)registryKeyCU.GetValue("");
                }
                else if (registryKeyLM != null)
                {
                    return (String)registryKeyLM.GetValue("");
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex);
                return "";
            }
        }

        /// <summary>
        /// レジストリにPCAgent情報を設定
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userId"></param>
        /// <param name="endpoint"></param>
        static void set_PCAgent(String tenantId, String userId, String endpoint)
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the first call makes the path. A
                // null value passed to SetValue throws ArgumentNullException, which is caught and
                // printed.
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(PCAgent))
                {
                    if (rk != null)
                    {
                        rk.SetValue("tenant_id", tenantId);
                        rk.SetValue("user_id", userId);
                        rk.SetValue("endpoint", endpoint);
                    }
                }
            }
            catch(Exception ex)
            {
                Console.Write(ex);
            }
        }

        /// <summary>
        /// レジストリのPCAgent情報を削除
        /// </summary>
        static void Delete_PCAgent_RegistryValue()
        {
            try
            {
                // Opened writable because values are deleted; if the key is absent, nothing is
                // done.
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(PCAgent, true))
                {
                    if (rk != null)
                    {
                        string[] RegNames = rk.GetValueNames();
                        foreach (string RegName in RegNames)
                        {
                            // Only the three values written by set_PCAgent are removed; other
                            // values and the key itself remain.
                            if (!string.IsNullOrEmpty(RegName) &&
                                 (RegName.Equals("tenant_id") || RegName.Equals("user_id") || RegName.Equals("endpoint")))
                            {
                                rk.DeleteValue(RegName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
        }

        /// <summary>
        /// MACアドレスの取得
        /// </summary>
        /// <returns></returns>
        static string get_MACAddress() {
            // Takes the first interface that is up, in enumeration order. PhysicalAddress.ToString
            // gives uppercase hex with no separators, e.g. "001A2B3C4D5E"; with none up it is empty.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault() ?? "";
        }
    }

    /// <summary>
    /// Base64 text codec whose byte encoding is chosen by name when the object is built.
    /// </summary>
    public class MyBase64str
    {
        System.Text.Encoding enc;
        public MyBase64str(string encStr)
        {
            enc = System.Text.Encoding.GetEncoding(encStr);
        }
        public string Encode(string str)
        {
            return System.Convert.ToBase64String(enc.GetBytes(str));
        }
        public string Decode(string str)
        {
            // Decoding reverses Encode: the Base64 text becomes bytes, and those bytes are read as
            // the chosen encoding.
            return enc.GetString(System.Convert.FromBase64String(str));
        }
    }
}
