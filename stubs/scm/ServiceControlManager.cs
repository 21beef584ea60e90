// Stand-in for the Windows service control manager, a host program Mono lacks (ServiceController
// and ManagedInstallerClass.InstallHelper throw there). Compiled when not building on Windows into
// 004_ServiceControllerApp, and into 006_PCAgent for its installer; only the members they call.
// Installed services are kept in the folder named by SCM_DATA_DIR (default ~/.config/program-scm):
// <name>.service holds the executable and start type; a service runs under mono-service, whose
// lock file <name>.lock holds its process id.
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        public string ServiceName { get; }

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SCM_DATA_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "program-scm");
                }
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private string ServiceFile { get { return Path.Combine(Folder, ServiceName + ".service"); } }
        private string LockFile { get { return Path.Combine(Folder, ServiceName + ".lock"); } }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(Folder, "*.service").Select(f => new ServiceController(Path.GetFileNameWithoutExtension(f))).ToArray();
        }

        public ServiceControllerStatus Status
        {
            get
            {
                RequireInstalled();
                return ProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Start()
        {
            Start(new string[0]);
        }

        public void Start(string[] args)
        {
            RequireInstalled();
            if (ProcessId() > 0)
            {
                throw new InvalidOperationException($"An instance of the service {ServiceName} is already running.");
            }
            File.Delete(LockFile);
            string exe = File.ReadAllLines(ServiceFile)[0];
            // mono-service runs only a full path (it changes to the executable's folder first); any
            // other one fails at once, as a missing service binary does for Windows.
            if (!Path.IsPathRooted(exe) || !File.Exists(exe))
            {
                throw new InvalidOperationException($"Cannot start service {ServiceName} on computer '.'.", new Win32Exception(2));
            }
            string arguments = $"-l:\"{LockFile}\" -d:\"{Path.GetDirectoryName(exe)}\" \"{exe}\" " + string.Join(" ", args.Select(a => $"\"{a}\""));
            using (Process starter = Process.Start(new ProcessStartInfo("mono-service", arguments) { UseShellExecute = false }))
            {
                starter.WaitForExit();
            }
        }

        public void Stop()
        {
            RequireInstalled();
            int pid = ProcessId();
            if (pid <= 0)
            {
                throw new InvalidOperationException($"The service {ServiceName} is not running.");
            }
            kill(pid, 15);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Threading.Thread.Sleep(200);
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Threading.Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
        }

        internal static void Register(string name, string exe, ServiceStartMode startType)
        {
            File.WriteAllLines(Path.Combine(Folder, name + ".service"), new[] { exe, startType.ToString() });
        }

        internal static void Remove(string name)
        {
            File.Delete(Path.Combine(Folder, name + ".service"));
        }

        private void RequireInstalled()
        {
            if (!File.Exists(ServiceFile))
            {
                throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
            }
        }

        /// <summary>
        /// The id of the service's live process, or 0 when it does not run.
        /// </summary>
        private int ProcessId()
        {
            int pid;
            return File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid)
                   && Directory.Exists("/proc/" + pid) ? pid : 0;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int kill(int pid, int signal);
    }
}

namespace System.Configuration.Install
{
    public static class ManagedInstallerClass
    {
        /// <summary>
        /// args: options ("/u" uninstalls, "/LogFile=" is accepted) then the assembly path.
        /// Runs the assembly's [RunInstaller(true)] installers: registers or removes each
        /// ServiceInstaller's service, and after an install runs the installer's after-install
        /// step, as Windows does.
        /// </summary>
        public static void InstallHelper(string[] args)
        {
            string path = Path.GetFullPath(args[args.Length - 1]);
            bool uninstall = args.Any(a => a.Equals("/u", StringComparison.OrdinalIgnoreCase) || a.Equals("/uninstall", StringComparison.OrdinalIgnoreCase));
            Assembly assembly = Assembly.LoadFrom(path);
            foreach (Type type in assembly.GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t)
                     && t.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true))
            {
                var installer = (Installer)Activator.CreateInstance(type);
                foreach (ServiceInstaller service in installer.Installers.OfType<ServiceInstaller>())
                {
                    if (uninstall)
                    {
                        using (var controller = new ServiceController(service.ServiceName))
                        {
                            if (controller.Status == ServiceControllerStatus.Running)
                            {
                                controller.Stop();
                                controller.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                        }
                        ServiceController.Remove(service.ServiceName);
                    }
                    else
                    {
                        ServiceController.Register(service.ServiceName, path, service.StartType);
                    }
                }
                if (!uninstall)
                {
                    typeof(Installer).GetMethod("OnAfterInstall", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(installer, new object[] { new Hashtable() });
                }
            }
        }
    }
}
