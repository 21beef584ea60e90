/*
 * Finds other running processes with the same process name as this one and restores and activates
 * their main windows; App calls this when a second launch is refused.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;

namespace TSVerification
{
    /// <summary>
    /// ユーザPCで複数起動しないための処理のクラス
    /// </summary>
    public class MyProcess
    {
        #region Const Field

        /// <summary> 通常サイズで表示する </summary>
        private const int SW_NORMAL = 1;
        #endregion

        #region Apis

        /// <summary> ウィンドウの表示状態を設定します </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary> アクティブウィンドウを変更します </summary>
        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        #region Methods

        /// <summary>
        /// 前回起動ウインドウを前面に回す
        /// 本プロセス以外に同じ実行ファイル名のプロセスがあれば、そのメインウィンドウを通常表示する
        /// 戻り値：通常表示に成功すればtrue、失敗ならfalse
        /// </summary>
        public static bool ShowPrevProcess()
        {
            Process curProc = Process.GetCurrentProcess();
            // Matching is by process name only, so any process with the same executable name
            // counts, including one started from another folder.
            Process[] procs = Process.GetProcessesByName(curProc.ProcessName);
            int curId = curProc.Id;

            bool bResult = false;

            foreach (Process proc in procs)
            {
                // Every other match is raised, not only the first, and the result is true as soon
                // as one exists, whether or not the window calls succeed.
                if (proc.Id != curId)
                {
                    ShowWindow(proc.MainWindowHandle, SW_NORMAL);
                    SetForegroundWindow(proc.MainWindowHandle);
                    bResult = true;
                }
            }

            return bResult;
        }

        #endregion
    }
}
