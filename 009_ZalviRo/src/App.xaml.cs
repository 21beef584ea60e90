/*
 * Runs the tray application, admitting one instance per process name and user. It then starts the
 * shared Agent, a tray icon and the hidden session-notification window. Startup posts a Logon
 * operation and then starts the four status schedulers in active mode. The tray menu either starts
 * them again in non-active mode or shuts the application down. On logoff or shutdown it stops all
 * schedulers and waits for one last operation post to finish.
 */
using APIConnector;
using PCInformation;
using ZalviRo.Implementations;
using ZalviRo.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace ZalviRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        Agent pcAgentCtrl;
        PCAgentService pcAgentform;
        /// <summary>
        /// Named after the process and the user, and kept open until Application_Exit so that later
        /// starts for the same user find it already exists.
        /// </summary>
        Mutex mutex;
        public void Application_Startup(object sender, StartupEventArgs e)
        {
            // createNew is false when another process for this user already created the mutex, so
            // this copy exits at once.
            if (!IsInstanceRunningForCurrentUser())
            {
                Environment.Exit(0);
                return;
            }
            try
            {
                // Mirrors the service-mode setting as a marker file at a common location. The file
                // is created empty when the configuration exists and removed otherwise; file
                // errors are ignored.
                if (HttpClientUtility.IsServiceModeConfExists())
                {
                    File.Create(HttpClientUtility.GetServiceModeCommonLocation()).Dispose();
                }
                else
                {
                    File.Delete(HttpClientUtility.GetServiceModeCommonLocation());
                }
            }
            catch { }
            
            if (pcAgentCtrl == null) { pcAgentCtrl = Agent.GetInstance(); }
            setNotifyIcon();
            // Must be created so its window handle registers for session-change notifications; it
            // is never shown.
            if (pcAgentform == null) { pcAgentform = new PCAgentService(); }

            // The Logon post is started before the status schedulers.
            SendPCOperationInvoke();
            SendPCStatusParams(true);
            pcAgentform.Visible = false;
            // Gives up the ownership taken at creation. The instance check depends only on the
            // named mutex existing, which lasts while this field keeps it open.
            mutex.ReleaseMutex();
            GC.KeepAlive(mutex);

        }

        private void SendPCStatusParams(bool isActive = false)
        {
            string[] arguments = { "-sendpcstatus", "-sendprintcountstatus", "-senddisplaystatus", "-sessionChange" };
            pcAgentCtrl.InvokeAgent(arguments, isActive);
        }

        private void SendPCOperationInvoke()
        {
            if (pcAgentCtrl != null)
            {
                pcAgentCtrl.UploadUserLogStatus("Logon", "Logon");
            }
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // Stops every running scheduler first. GetPCOperationLogOffScheduler still works
            // afterwards because Dispose only clears the list.
            if (pcAgentCtrl != null) { pcAgentCtrl.DisposeAgent(); }
           
            switch (e.ReasonSessionEnding)
            {
                case ReasonSessionEnding.Logoff:
                case ReasonSessionEnding.Shutdown:
                    SessionLogger.Log(ReasonSessionEnding.Logoff.ToString());
                    // The session-ending reason, Logoff or Shutdown, becomes the posted operation
                    // name.
                    IScheduler pcpostScheduler = pcAgentCtrl.GetPCOperationLogOffScheduler(e.ReasonSessionEnding.ToString());
                    (pcpostScheduler as Implementations.PCOperationScheduler).PostAsyncSignOffData();
                    // Blocks the session-ending handler, polling every 50 ms, until the post
                    // object reports it is no longer scheduled.
                    while (pcpostScheduler.IsScheduled)
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    break;
            }
        }

        public void Application_Exit(object sender, ExitEventArgs e)
        {
            if (pcAgentCtrl != null) { pcAgentCtrl.DisposeAgent(); }
            try
            {
                mutex.Dispose();
            }
            catch (Exception) { }
        }

        private void setNotifyIcon()
        {
            NotifyIcon notifyIcon = new NotifyIcon
            {
                Text = "PC Agent Notifier"
            };

            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NotifyIcon.ico");
            notifyIcon.Icon = new System.Drawing.Icon(path);
            notifyIcon.Visible = true;

            var contextMenu = new ContextMenuStrip();
            var menuOpen = new ToolStripMenuItem();
            menuOpen.Text = "Resend - PC status";
            menuOpen.Click += MenuOpen_Click;
            var menuClose = new ToolStripMenuItem();
            menuClose.Text = "Stop PC Agent";
            menuClose.Click += MenuClose_Click;
            contextMenu.Items.AddRange(new ToolStripMenuItem[] { menuOpen, menuClose });
            notifyIcon.ContextMenuStrip = contextMenu;
        }

        private void MenuOpen_Click(object sender, EventArgs e)
        {
            // Passes the default isActive of false, unlike startup, which passes true. A
            // non-active display post object clears IsScheduled after posting, so the Agent
            // cleanup can drop it.
            SendPCStatusParams();
        }

        private void MenuClose_Click(object sender, EventArgs e)
        {
            this.Shutdown();
        }

        private bool IsInstanceRunningForCurrentUser()
        {
            mutex = new Mutex(true, Process.GetCurrentProcess().ProcessName + Environment.UserName, out bool createNew);
             
            return createNew;
        }
    }
}
