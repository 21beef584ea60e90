/*
 * Entry point that lets only one instance run, using a named mutex, and requires exactly four
 * arguments. When the second argument is --uninstall, it waits two seconds and deletes the folder
 * given as the fourth; otherwise it opens the download form with all four arguments.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Downloader
{
    static class Program
    {
        private const string mutex_name = "PC-PORTAL Installer Downloader";
        /// <summary>
        /// Held for the whole process, so a second launch cannot acquire it and exits at once.
        /// </summary>
        private static Mutex mutex = new Mutex(false, mutex_name);

        [STAThread]
        static void Main(string[] args)
        {
            bool isNewInstance = false;

            try
            {
                // A zero timeout tests ownership without blocking.
                isNewInstance = mutex.WaitOne(0, true);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is still acquired by this thread, so this case counts as a
                // new instance.
                isNewInstance = true;
            }

            if (!isNewInstance)
            {
                return;
            }

            if (args.Length != 4)
            {
                return;
            }

            if (args[1] == "--uninstall")
            {
                try
                {
                    // Unlike normal mode, args[3] names a folder here rather than an application
                    // path.
                    Thread.Sleep(2000);
                    DeleteDirectory(args[3]);
                }
                catch (Exception) { }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                Application.Run(new Downloader.Main(args));
            }
        }

        /// <summary>
        /// Same steps as Main.DeleteDirectory: files after a forced collection, then subfolders
        /// recursively, then the folder itself.
        /// </summary>
        private static void DeleteDirectory(string target_dir)
        {
            try
            {

                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    File.Delete(file);
                }

                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, true);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
