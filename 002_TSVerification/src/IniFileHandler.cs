/*
 * Declares Win32 profile-file functions from kernel32 for reading and writing values in INI files;
 * it holds no state, and each call names the file, section and key directly.
 */
using System.Text;
using System.Runtime.InteropServices;

using System.Windows;
using System.IO.MemoryMappedFiles;
using System.Security.Principal;
using System.Security.AccessControl;


namespace TSVerification
{
    //INIファイルハンドリング処理
    class IniFileHandler
    {

        /// <summary>
        /// No CharSet is given, so C# marshals strings as ANSI and the runtime binds to the A entry
        /// point; the result is the count of characters copied, and nSize should not exceed the
        /// StringBuilder's capacity.
        /// </summary>
        [DllImport("KERNEL32.DLL")] // GetPrivateProfileString
        public static extern uint GetPrivateProfileString(
                                    string lpAppName,        // セクション名
                                    string lpKeyName,        // キー名
                                    string lpDefault,        // 初期値
                                    System.Text.StringBuilder lpReturnedString, // 取得バッファ
                                    uint nSize,              // サイズ
                                    string lpFileName        // ファイル名
                                  );

        /// <summary>
        /// Binds the same ANSI function explicitly but fills a byte array, leaving the caller to
        /// decode the raw bytes with the right code page.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA")] // char*用GetPrivateProfileStringA
        public static extern uint GetPrivateProfileStringByByteArray(
                                    string lpAppName,        // セクション名
                                    string lpKeyName,        // キー名
                                    string lpDefault,        // 初期値
                                    byte[] lpReturnedString, // 取得バッファ
                                    uint nSize,              // サイズ
                                    string lpFileName        // ファイル名
                                  );
        /// <summary>
        /// Returns nDefault when the key is missing, as the Win32 function does.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileInt(
                                    string lpAppName,        //セクション名
                                    string lpKeyName,        // キー名
                                    int nDefault,             // デフォルト整数    
                                    string lpFileName       // ファイル名
                                  );

        /// <summary>
        /// A nonzero result means success; the file is created if it does not exist.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint WritePrivateProfileString(
                                    string lpAppName,        //セクション名
                                    string lpKeyName,        // キー名
                                    string lpString,             // 追加文字列    
                                    string lpFileName       // ファイル名
                                   );

    }
}
