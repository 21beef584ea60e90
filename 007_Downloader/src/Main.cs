/*
 * Downloads an installer for a given version, checks its SHA-256 against text fetched from a
 * second URL, and then shows a Confirm prompt with the installer path. The constructor reads four
 * command-line values and prepares the download folder. Load creates a BackgroundWorker and calls
 * Download_Load, which runs processDownload on a pool thread and marshals its result to
 * DownloadFinished through Invoke. An empty string from processDownload signals failure, and
 * DownloadFinished then picks a prompt from m_noresponse and m_Counter. UpdateInstall, when
 * called, asks the application at args[3] to close and starts the stored installer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Net.Http;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Downloader
{
    public partial class Main : Form
    {
        string m_version = "";
        string m_pcportal_path = "";
        string m_downloaded_installer_path = "";
        string m_download_url = "";
        /// <summary>
        /// Root under the roaming AppData folder; each version gets its own subfolder inside it,
        /// and the OK button of the error layout deletes this whole root.
        /// </summary>
        string m_downloadPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\lanvano-office\\appdownload_install";
        string m_downloadHashURL = "";
        /// <summary>
        /// Set by processDownload to the root combined with m_version, so a version argument V
        /// gives the folder root\V.
        /// </summary>
        public string m_installer_directory = "";
        /// <summary>
        /// One client for every HEAD, GET and hash request, routed through the system proxy by
        /// CreateHttpClient; being static, it is shared by all Main instances.
        /// </summary>
        private static readonly HttpClient _httpClient = CreateHttpClient();

        /// <summary>
        /// Set once a downloaded or reused installer matches the server hash, and again on success
        /// in DownloadFinished; while true, losing the network no longer swaps in the error layout.
        /// </summary>
        private bool m_downloadcompleted = false;
        /// <summary>
        /// Client-coordinate point where the left button went down, used as the drag anchor by
        /// Main_MouseMove.
        /// </summary>
        private Point m_mousePoint;
        private ResourceManager resourceManager;
        /// <summary>
        /// Counts failed downloads that reached the retry prompts: 0 shows Try1, 1 shows Try2, and
        /// 2 or more shows LastTry; nothing in this class resets it.
        /// </summary>
        private int m_Counter = 0;

        /// <summary>
        /// Public and created in Main_Load; processDownload and DownloadFinished check it for null
        /// before use.
        /// </summary>
        public BackgroundWorker bgworker = null;
        /// <summary>
        /// Set by processDownload when a download produced an empty file or a size different from
        /// the HEAD length; DownloadFinished then shows the NoResponse prompt instead of counting a
        /// retry.
        /// </summary>
        private bool m_noresponse = false;
        /// <summary>
        /// Becomes true when the worker ends its loop or is cancelled; DownloadFinished checks it
        /// together with IsBusy before sending the completion report.
        /// </summary>
        private bool m_progresscompleted = false;
        /// <summary>
        /// Signature used to marshal processDownload's result, an installer path or the marker
        /// "downloadError", onto the UI thread.
        /// </summary>
        public delegate void DelegateDownloadFinished(string installer_path);
        public delegate void DelegateUIUpdate();

        private static HttpClient CreateHttpClient()
        {
            // The proxy comes from the operating system's settings, so downloads and hash requests
            // go through the same proxy the OS uses.
            var handler = new HttpClientHandler
            {
                Proxy = WebRequest.GetSystemWebProxy(),
                UseProxy = true
            };
            return new HttpClient(handler);
        }

        public Main(string[] args)
        {
            this.InitializeComponent();

            try
            {
                // Argument order is fixed: version, installer URL, hash URL, application path;
                // fewer than four values throw here and the catch closes the form.
                m_version = args[0];
                m_download_url = args[1];
                m_downloadHashURL = args[2];
                m_pcportal_path = args[3];

                // Subscribed before the download starts so that a lost connection at any later
                // point can replace the progress view with the error layout.
                NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);

                // The base name is built from the UI culture name, for example
                // Downloader.Localization.Resource_ja-JP for ja-JP; every later GetString call
                // goes through this manager.
                resourceManager = new ResourceManager("Downloader.Localization.Resource_" + CultureInfo.CurrentUICulture.Name, Assembly.GetExecutingAssembly()); // inject locale text
                // Aligns the UI culture of this thread with its formatting culture after the
                // resource manager has already been chosen.
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                
            }
            catch (Exception)
            {
                this.Close();
            }

            // The root must exist before processDownload creates the per-version subfolder; a
            // failure here is only logged.
            if (!Directory.Exists(m_downloadPath))
            {
                try
                {
                    Directory.CreateDirectory(m_downloadPath);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Removes a folder tree: files first, then each subfolder recursively, then the folder
        /// itself with a recursive delete; the first exception stops the walk and is only logged,
        /// which can leave a partly deleted tree.
        /// </summary>
        public void DeleteDirectory(string target_dir)
        {
            try
            {

                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    // Forces a collection and waits for finalizers so that file handles held by
                    // unreachable objects are closed before the delete.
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

        /// <summary>
        /// NetworkChange raises this event on a background thread, so UI changes go through Invoke;
        /// a reconnect only logs and does not restore the progress view.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            try
            {
                if (e.IsAvailable)
                {
                    Console.WriteLine("Network connected!");
                }
                else
                {
                    // Once an installer is verified, losing the network no longer matters, so the
                    // layout is left unchanged.
                    if (!m_downloadcompleted)
                    {
                        this.Invoke(new Action(() =>
                        {
                            progressBar.Visible = false;
                            labelPrompt.Visible = false;

                            pictureBox1.Visible = true;

                            // Error layout: opaque light background, widened to 400 so both
                            // message labels, which start at x=80 beside the icon, fit on the
                            // form.
                            this.Opacity = 1.0;
                            this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                            this.Width = 400;
                            this.Height = 85;
                            nwError1.Visible = true;
                            nwError2.Visible = true;

                            nwError1.Text = resourceManager.GetString("networkError1Text");
                            nwError2.Text = resourceManager.GetString("networkError2Text");

                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// The borderless form has no title bar, so this handler and Main_MouseMove together let
        /// the user drag it with the left button.
        /// </summary>
        private void Main_MouseDown(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                m_mousePoint = new Point(e.X, e.Y);
            }
        }

        private void Main_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Shifts the form by the cursor's offset from the anchor so the grabbed point
                // stays under the cursor; pressed at (10,5) and moved to (15,5), the form moves 5
                // px right.
                this.Left += e.X - m_mousePoint.X;
                this.Top += e.Y - m_mousePoint.Y;
            }
        }

        /// <summary>
        /// The worker is created before Download_Load because processDownload starts it with
        /// RunWorkerAsync; cancellation is enabled for the failure path, and progress reports drive
        /// the bar.
        /// </summary>
        private void Main_Load(object sender, EventArgs e)
        {
            bgworker = new BackgroundWorker();
            bgworker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_Completed);
            bgworker.ProgressChanged += new ProgressChangedEventHandler(bgworker_ProgressChanged);
            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
            Download_Load();
        }

        /// <summary>
        /// Sets the bar from the worker's report; the "downloadCompleted" marker sent by
        /// DownloadFinished forces 100 and turns further reports off, so the timed loop stops
        /// moving the bar.
        /// </summary>
        private void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                progressBar.Value = e.ProgressPercentage;
                // DoEvents lets pending messages run before the bar is repainted and the
                // percentage is drawn over it.
                Application.DoEvents();
                this.progressBar.Refresh();

                if (e.UserState != null && e.UserState.ToString() == "downloadCompleted")
                {
                    progressBar.Value = 100;
                    bgworker.WorkerReportsProgress = false;
                }

                // With the default Minimum 0 and Maximum 100 this equals the bar value; for
                // example, value 42 gives (42-0)/(100-0)*100 = 42.
                int percent = (int)(((double)(progressBar.Value - progressBar.Minimum) / (progressBar.Maximum - progressBar.Minimum)) * 100);
                using (Graphics gr = progressBar.CreateGraphics())
                {
                    // The text is drawn straight onto the bar, centred by subtracting half the
                    // measured text size from the bar's midpoint; on the 258-px bar the midpoint x
                    // is 129.
                    gr.DrawString(percent.ToString() + "%", SystemFonts.DefaultFont, Brushes.Black, new PointF(progressBar.Width / 2 - gr.MeasureString(percent.ToString() + "%", SystemFonts.DefaultFont).Width / 2, progressBar.Height / 2 - gr.MeasureString(percent.ToString() + "%", SystemFonts.DefaultFont).Height / 2));
                }
            }));
        }

        //download progress function
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Time-based progress, not tied to received bytes: 101 steps of 1.5 s each take about
            // 151.5 s to reach 100.
            for (int i = 0; i <= 100; i++)
            {
                // Checked before each sleep, so a CancelAsync call stops the loop within one 1.5 s
                // step.
                if (bgworker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                Thread.Sleep(1500);
                // Reports stop once the completion marker has set WorkerReportsProgress to false,
                // which leaves the bar at 100.
                if (bgworker.WorkerReportsProgress)
                {
                    bgworker.ReportProgress(i);
                }
            }
        }

        /// <summary>
        /// Runs after a normal end or a cancellation; the flag tells DownloadFinished that the
        /// worker can no longer take a report.
        /// </summary>
        private void backgroundWorker_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            this.Invoke(new Action(() =>
            {
                m_progresscompleted = true;
            }));
        }

        /// <summary>
        /// Puts the form into the downloading layout and shows the error layout at once if no
        /// network interface is up. It then starts processDownload on a pool thread; the download
        /// is attempted even when the network check fails.
        /// </summary>
        public void Download_Load()   //developed Load Event
        {
            try
            {
                this.TopMost = true;

                if (Screen.AllScreens.Length <= 1)
                {
                    int height = Screen.PrimaryScreen.WorkingArea.Height;
                    int width = Screen.PrimaryScreen.WorkingArea.Width;
                    // Centred horizontally on the primary screen's working area and 20 px above
                    // its bottom edge; with the designer size 300x78 still in effect, a 1920x1040
                    // area gives (810, 942).
                    this.Location = new Point((width / 2) - (this.Width / 2), height - this.Height - 20);    //set form location
                }
                else
                {
                    int height = Screen.PrimaryScreen.WorkingArea.Height;
                    int width = Screen.PrimaryScreen.WorkingArea.Width;
                    this.Location = new Point((width / 2) - (this.Width / 2), height - this.Height - 20);    //set form location
                }

                progressBar.Visible = true;
                labelPrompt.Visible = true;

                // Sets the downloading look explicitly, undoing the error layout's opacity, colour
                // and width if that layout was shown before.
                this.Opacity = 0.5;
                this.BackColor = System.Drawing.Color.Black;
                this.Width = 300;
                this.Height = 85;

                nwError1.Visible = false;
                nwError2.Visible = false;

                pictureBox1.Visible = false;

                labelPrompt.Text = resourceManager.GetString("downloadingNewAppText");

                // Only a snapshot at load time; later changes arrive through
                // NetworkChange_NetworkAvailabilityChanged.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    Console.WriteLine("Network is available");
                }
                else
                {
                    this.Invoke(new Action(() =>
                    {
                        progressBar.Visible = false;
                        labelPrompt.Visible = false;

                        pictureBox1.Visible = true;

                        this.Opacity = 1.0;
                        this.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                        this.Width = 400;
                        this.Height = 85;
                        nwError1.Visible = true;
                        nwError2.Visible = true;

                        nwError1.Text = resourceManager.GetString("networkError1Text");
                        nwError2.Text = resourceManager.GetString("networkError2Text");

                    }));
                }

                Task.Run(async () =>
                {
                    string installer_path = await processDownload();

                    // Every error exit in processDownload returns an empty string, so this branch
                    // covers all of them.
                    if (installer_path == "")
                    {
                        // A failed download leaves no progress worker running, so that Retry can
                        // start it again and no progress report reaches a closed form.
                        bgworker?.CancelAsync();
                        while (bgworker?.IsBusy == true) await Task.Delay(100);
                        // DownloadFinished treats the literal "downloadError" as the failure case
                        // rather than as a path.
                        this.Invoke(new DelegateDownloadFinished(DownloadFinished), "downloadError");
                        return;
                    }

                    // Stored for UpdateInstall, which later passes it to process_update_install.
                    this.m_downloaded_installer_path = installer_path;
                    this.Invoke(new DelegateDownloadFinished(DownloadFinished), installer_path);
                });
            }
            catch (Exception ex)
            {
                // Any setup error ends the program; exceptions inside the task started above do
                // not reach this catch.
                Console.WriteLine(ex.Message);
                Application.Exit();
            }
        }

        public string GetDownloadPath()
        {
            return m_downloadPath;
        }

        public string GetVersion()
        {
            return m_version;
        }

        public string GetPCPortalPath()
        {
            return m_pcportal_path;
        }

        /// <summary>
        /// Main function to Download New Installer from their web server.
        /// </summary>
        public async Task<string> processDownload()
        {
            // Both flags are reset so that a new attempt does not carry over a no-response result
            // or a finished worker from an earlier attempt.
            m_noresponse = false;
            m_progresscompleted = false;

            this.m_installer_directory = Path.Combine(GetDownloadPath(), GetVersion());
            string file_path = "";
            // A folder left from an earlier run is verified first: a hash mismatch, or any error
            // such as a missing installer.exe making the hash call throw, deletes the folder so
            // the installer is downloaded again.
            if (Directory.Exists(m_installer_directory))
            {
                try
                {
                    
                    file_path = Path.Combine(m_installer_directory, "installer.exe");
                    string hashValue = (await _httpClient.GetStringAsync(m_downloadHashURL)).Trim();
                    string downloadFileHash = GetHashValueExe(file_path).Trim();
                    if (File.Exists(file_path) && (downloadFileHash != hashValue))
                    {
                        DeleteDirectory(m_installer_directory);
                    }

                    // A matching installer stays in place, is found by the .exe scan below, and so
                    // leads to the reuse branch.
                    if (File.Exists(file_path) && (downloadFileHash == hashValue))
                    {
                        m_downloadcompleted = true;
                    }

                }
                catch (Exception ex)
                {
                    DeleteDirectory(m_installer_directory);
                    Console.WriteLine(ex.Message);
                }
            }

            // Recreates the per-version folder on first use or after a deletion above; a failure
            // here is only logged.
            if (Directory.Exists(m_installer_directory) == false)
            {
                try
                {
                    Directory.CreateDirectory(m_installer_directory);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            DirectoryInfo dirInfo = new DirectoryInfo(m_installer_directory);
            string installer_path = "";
            // Takes an .exe with the Archive attribute; when several qualify, the last one listed
            // wins, and an empty result means a fresh download.
            foreach (FileInfo fileInfo in dirInfo.GetFiles("*.exe"))
            {
                if (FileAttributes.Archive == (File.GetAttributes(fileInfo.FullName) & FileAttributes.Archive) && Path.GetExtension(fileInfo.FullName).ToLower() == ".exe")
                {
                    installer_path = fileInfo.FullName;
                }
            }

            //ダウンロードプログラム確認/////////////////////////////////////////////////

            if (installer_path == "")
            {
                try
                {
                    int percent = 0;

                    // Draws 0% on the bar before the worker makes its first report about 1.5 s
                    // later.
                    using (Graphics gr = progressBar.CreateGraphics())
                    {
                        gr.DrawString(percent.ToString() + "%", SystemFonts.DefaultFont, Brushes.Black, new PointF(progressBar.Width / 2 - gr.MeasureString(percent.ToString() + "%", SystemFonts.DefaultFont).Width / 2, progressBar.Height / 2 - gr.MeasureString(percent.ToString() + "%", SystemFonts.DefaultFont).Height / 2));
                    }

                    Stopwatch stopwatch = new Stopwatch();

                    file_path = Path.Combine(m_installer_directory, "installer.exe");

                    // Starts the timed progress loop, whose RunWorkerCompleted later sets
                    // m_progresscompleted.
                    if (bgworker != null)
                    {
                        bgworker.RunWorkerAsync();
                    }

                    long totalBytes = 0;
                    try
                    {
                        // HEAD is used only to learn the expected size; a missing Content-Length
                        // header leaves totalBytes at 0, which turns off the size comparison
                        // below.
                        var headRequest = new HttpRequestMessage(HttpMethod.Head, m_download_url);
                        Console.WriteLine("m_download_url HEAD request sent.");
                        using (HttpResponseMessage response = await _httpClient.SendAsync(headRequest))
                        {
                            response.EnsureSuccessStatusCode();
                            totalBytes = response.Content.Headers.ContentLength ?? 0;
                        }
                    }
                    catch (HttpRequestException e)
                    {
                        Console.WriteLine("HEAD request failed: " + e.Message);
                        return "";
                    }

                    try
                    {
                        // A partial file from an earlier attempt is removed before the new one is
                        // written.
                        if (File.Exists(file_path))
                        {
                            File.Delete(file_path);
                        }

                        stopwatch.Start();

                        await Task.Delay(1000);

                        Console.WriteLine("DownloadFile method invoked.");

                        // ResponseHeadersRead lets the body stream to disk without being buffered
                        // in memory first, through an 8192-byte asynchronous file buffer.
                        using (HttpResponseMessage response = await _httpClient.GetAsync(m_download_url, HttpCompletionOption.ResponseHeadersRead))
                        {
                            response.EnsureSuccessStatusCode();

                            using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                            using (FileStream fileStream = new FileStream(file_path, System.IO.FileMode.Create, System.IO.FileAccess.Write, FileShare.None, 8192, true))
                            {
                                await contentStream.CopyToAsync(fileStream);

                            }
                        }
                        stopwatch.Stop();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        return "";
                    }

                    // Elapsed covers the one-second delay and the whole GET, so it is slightly
                    // longer than the transfer itself.
                    TimeSpan ts = stopwatch.Elapsed;
                    FileInfo fi = new FileInfo(file_path);
                    long fileSize = fi.Length;

                    // Within 180 s any non-empty file is accepted; only slower downloads are
                    // checked against the HEAD size, and empty files always fail. A 200 s download
                    // of 4,999,000 bytes against a HEAD length of 5,000,000 sets m_noresponse and
                    // fails, while an equal size goes on to the hash check.
                    if ((ts.TotalSeconds <= 180) && (fileSize > 0))
                    {
                        m_noresponse = false;
                    }
                    // Without a length from HEAD only an empty file counts as no response.
                    else if (fileSize == 0 || (totalBytes != 0 && fileSize != totalBytes))
                    {
                        m_noresponse = true;
                        return "";
                    }
                    
                    installer_path = file_path;

                    try
                    {
                        // The installer is accepted only when its uppercase SHA-256 hex equals the
                        // trimmed text at the hash URL; on a mismatch the progress worker is
                        // cancelled and the attempt fails.
                        string hashValue = (await _httpClient.GetStringAsync(m_downloadHashURL)).Trim();
                        string downloadFileHash = GetHashValueExe(installer_path).Trim();
                        if (File.Exists(installer_path) && (downloadFileHash != hashValue))
                        {
                            if (bgworker != null)
                            {
                                bgworker.CancelAsync();
                            }

                            return "";
                        }
                        if (File.Exists(installer_path) && (downloadFileHash == hashValue))
                        {
                            m_downloadcompleted = true;
                        }
                    }
                    catch (HttpRequestException e)
                    {
                        Console.WriteLine("HTTP error during post-download hash check: " + e.Message);
                        return "";
                    }

                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return "";
                }

                await Task.Delay(130000);     ///このdelay指定は、バックグラウンドで動てるプロセスが全部終わるまでまってからインストーラを実行するために入れられました。
            }
            else
            {
                try
                {
                    // A reused installer has no byte progress, so the bar switches to a marquee
                    // animation; Invoke is needed because this code runs on a pool thread.
                    this.Invoke(new Action(() =>
                    {
                        progressBar.Style = ProgressBarStyle.Marquee;
                        progressBar.MarqueeAnimationSpeed = 50;
                    }));

                    // The reused file is checked against the server hash once more; a mismatch
                    // fails the attempt without deleting the file.
                    string hashValue = (await _httpClient.GetStringAsync(m_downloadHashURL)).Trim();
                    string downloadFileHash = GetHashValueExe(installer_path).Trim();
                    if (File.Exists(installer_path) && (downloadFileHash != hashValue))
                    {
                        return "";
                    }
                    if (File.Exists(installer_path) && (downloadFileHash == hashValue))
                    {
                        m_downloadcompleted = true;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return "";
                }

                await Task.Delay(10000);
            }


            // Fresh downloads wait 130 s plus this second, and reused installers 10 s plus this
            // second, before the path is returned.
            await Task.Delay(1000);

            return installer_path;
        }

        /// <summary>
        /// Function to run Uninstaller of PC PORTAL for update new version, after that run Downloaded New Installer for install new PC PORTAL.
        /// </summary>
        public void UpdateInstall()
        {
            try
            {
                // Brings the hidden form back on top with a marquee bar while the close and
                // install steps run off the UI thread.
                TopMost = true;
                this.Show();

                progressBar.MarqueeAnimationSpeed = 50;
                progressBar.Style = ProgressBarStyle.Marquee;

                // The steps run in order: ask the application to close, start the installer, then
                // exit this program; each label change is marshalled to the UI thread.
                Task.Run(async () =>
                {
                    this.Invoke(new DelegateUIUpdate(() =>
                    {
                        labelPrompt.Text = resourceManager.GetString("appCLosedText");
                    }));
                    await process_quit_pcportal();

                    this.Invoke(new DelegateUIUpdate(() =>
                    {
                        labelPrompt.Text = resourceManager.GetString("installingNewAppText");
                    }));
                    await process_update_install(m_downloaded_installer_path);

                    // Exits as soon as the installer process has been started, without waiting for
                    // it to finish.
                    this.Invoke(new DelegateUIUpdate(ProcessUpdateInstallFinished));
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        //Quit pcportal application.
        async Task<bool> process_quit_pcportal()
        {
            string pcportal_path = GetPCPortalPath();

            try
            {
                // Starts the application path from args[3] with --close; the one-second delay is
                // the only wait for it to shut down, and a start failure is only logged.
                Process.Start(new ProcessStartInfo() { FileName = pcportal_path, Arguments = "--close" });

                await Task.Delay(1000);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return true;
        }

        ///function to install the ne wapplication.
        async Task<bool> process_update_install(string installer_path)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                // No arguments are passed; the method returns false only if starting the process
                // throws.
                process.StartInfo.FileName = installer_path;
                process.StartInfo.Arguments = "";
                process.Start();

                await Task.Delay(500);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public async Task<bool> process_launch_pcportal()
        {
            try
            {
                // Starts the application at the stored path and waits 2 s; returns false if the
                // start throws.
                Process.Start(GetPCPortalPath());

                await Task.Delay(2000);

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private void DownloadFinished(string installer_path)
        {
            // Runs on the UI thread with either a verified installer path or "downloadError" and
            // chooses which Confirm prompt to show.
            if (installer_path == "downloadError")
            {
                m_downloadcompleted = false;
                // A no-response failure shows its own prompt and does not advance m_Counter.
                if (m_noresponse == true)
                {
                    Confirm confirm_prompt = new Confirm(this, "NoResponse");
                    confirm_prompt.Show();
                    return;
                }

                // Escalates with each counted failure: Try1 first, then Try2, then LastTry for
                // every later failure.
                if (m_Counter == 0)
                {
                    Confirm confirm_prompt = new Confirm(this, "Try1"); 
                    confirm_prompt.Show();
                    m_Counter++;
                }
                else if (m_Counter == 1)
                {
                    Confirm confirm_prompt = new Confirm(this, "Try2"); 
                    confirm_prompt.Show();
                    m_Counter++;
                }
                else
                {
                    Confirm confirm_prompt = new Confirm(this, "LastTry");
                    confirm_prompt.Show();
                }
            }
            else
            {
                // If the download finished before the timed loop, the completion marker snaps the
                // bar to 100 and stops further reports; a worker that has already ended gets no
                // report.
                if (bgworker != null)
                {
                    if (bgworker.IsBusy)
                    {
                        if (m_progresscompleted == false)
                        {
                            bgworker.ReportProgress(100, "downloadCompleted");
                        }
                    }
                }

                m_downloadcompleted = true;

                // The progress form is hidden while the Confirm prompt is shown; UpdateInstall
                // shows it again.
                this.Hide();

                Confirm confirm = new Confirm(this, installer_path);
                confirm.Show();
            }
        }

        private void ProcessUpdateInstallFinished()
        {
            Application.Exit();
        }

        /// <summary>
        /// Handler of the OK button in the network error layout: removes the whole download root,
        /// including every version folder, and then exits.
        /// </summary>
        private void deletedir_Click(object sender, EventArgs e)
        {
            DeleteDirectory(m_downloadPath);
            Application.Exit();
        }

        private void Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes reported as UserClosing, such as Alt+F4, are cancelled; Application.Exit uses
            // a different close reason and still ends the program.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Returns the file's SHA-256 as 64 uppercase hex digits without dashes, so bytes AB 01
        /// begin the string "AB01"; the server's hash must use the same uppercase form because the
        /// comparisons are case-sensitive, and a missing file throws to the caller.
        /// </summary>
        public string GetHashValueExe(string filePath)
        {
            using (SHA256 sha256 = SHA256.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                byte[] hashBytes = sha256.ComputeHash(stream);
                return BitConverter.ToString(hashBytes).Replace("-", "").ToUpperInvariant(); // convert to hex string, remove dash
            }
        }
    }
}
