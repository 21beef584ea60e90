/*
 * Hidden WinForms control whose window handle receives WTS session-change messages for the current
 * session. Each recognised change becomes an UploadUserLogStatus call on the shared Agent, with an
 * operation name and a Logon or Logoff session log type. Registration happens in the constructor
 * and is undone when the handle is destroyed.
 */
using PCInformation;
using ZalviRo.Implementations;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalviRo
{
    public class PCAgentService  : Control
    {

        [DllImport("WtsApi32.dll", SetLastError = true)]
        private static extern bool WTSRegisterSessionNotification(IntPtr hWnd, [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("WtsApi32.dll")]
        private static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);
        /// <summary>
        /// Zero limits notifications to the session this process runs in.
        /// </summary>
        private const int NOTIFY_FOR_THIS_SESSION = 0;
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WTS_SESSION_LOCK = 0x7;
        private const int WTS_SESSION_UNLOCK = 0x8;
        private const int WTS_REMOTE_CONNECT = 0x3;
        private const int WTS_REMOTE_DISCONNECT = 0x4;
        private const int WTS_SESSION_LOGON = 0x5;
        private const int WTS_SESSION_LOGOFF = 0x11;

        public PCAgentService()
        {
            
            // Reading Handle forces the window to be created, so there is a handle to register.
            if (!WTSRegisterSessionNotification(Handle, NOTIFY_FOR_THIS_SESSION))
            {
                // A failed registration throws an exception built from the last Win32 error, so
                // PCAgentService cannot be constructed without session notifications.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            WTSUnRegisterSessionNotification(Handle);
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_WTSSESSION_CHANGE)
            {
                // For WM_WTSSESSION_CHANGE, the kind of change arrives in wParam.
                int param = m.WParam.ToInt32();
                // Lock and remote disconnect are logged as Logoff, and unlock and remote connect
                // as Logon, while the posted operation names the exact event.
                if (param == WTS_SESSION_LOCK)
                {
                    Agent.GetInstance().UploadUserLogStatus("SessionLock", WTS.Logoff.ToString());
                }
                else if (param == WTS_SESSION_UNLOCK)
                {
                    Agent.GetInstance().UploadUserLogStatus("SessionUnlock", WTS.Logon.ToString());
                }
                else if (param == WTS_REMOTE_CONNECT)
                {
                    Agent.GetInstance().UploadUserLogStatus("RemoteConnect", WTS.Logon.ToString());
                }
                else if (param == WTS_REMOTE_DISCONNECT)
                {
                    Agent.GetInstance().UploadUserLogStatus("RemoteDisconnect", WTS.Logoff.ToString());
                }
                else if (param == WTS_SESSION_LOGON)
                {
                    Agent.GetInstance().UploadUserLogStatus(WTS.Logon.ToString(), WTS.Logon.ToString());
                }
                else if (param == (int)WTS.Logoff)
                {
                    Agent.GetInstance().UploadUserLogStatus(WTS.Logoff.ToString(), WTS.Logoff.ToString());
                }
            }
            else if (m.Msg == WTS_SESSION_LOGOFF)
            {
                Agent.GetInstance().UploadUserLogStatus(WTS.Logoff.ToString(), WTS.Logoff.ToString());
            }
            // Every message, handled or not, still goes on to the base window procedure.
            base.WndProc(ref m);
        }
    }
}
