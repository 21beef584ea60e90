/*
 * Exercises the Downloader form against a local HttpListener that serves a random installer and
 * its SHA-256 hex. One test awaits processDownload directly and expects a stale installer with the
 * wrong hash to be replaced. The other runs the form on its own STA thread, lets the first
 * download fail with 503, clicks retry on the Confirm dialog once the server is up, and expects
 * exactly one installer download. Both tests return at once when DISPLAY is unset.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Program.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// Serves the installer and its hash on this machine, counting installer downloads.
        /// </summary>
        private sealed class InstallerServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// The base URL includes the port chosen at construction and ends with a slash, so file
            /// names can be appended directly.
            /// </summary>
            public readonly string Url;
            /// <summary>
            /// Incremented with Interlocked on the listener's task and read by the test thread.
            /// </summary>
            public int Downloads;
            /// <summary>
            /// Read on every request, so the test can switch the server between failing and serving
            /// while it is running.
            /// </summary>
            public bool Down;

            public InstallerServer(byte[] installer)
            {
                // Random.Next excludes its upper bound, so the port lies between 20000 and 39999;
                // if that port is in use, Start throws.
                int port = new Random().Next(20000, 40000);
                Url = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes
                // leaves a plain 64-character hex string.
                string hash = BitConverter.ToString(SHA256.Create().ComputeHash(installer)).Replace("-", "");
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, and the catch ends
                        // the loop quietly.
                        try { context = listener.GetContext(); } catch { return; }
                        if (Down) context.Response.StatusCode = 503;
                        // While Down is set the body is empty; a path ending in .sha256 gets the
                        // hash as ASCII, and any other path gets the installer bytes.
                        byte[] body = Down ? new byte[0] : context.Request.Url.AbsolutePath.EndsWith(".sha256") ? System.Text.Encoding.ASCII.GetBytes(hash) : installer;
                        // body == installer compares references, so only GET replies that carry
                        // the installer are counted: HEAD requests, hash fetches and 503 replies
                        // are not.
                        if (context.Request.HttpMethod == "GET" && body == installer) Interlocked.Increment(ref Downloads);
                        context.Response.ContentLength64 = body.Length;
                        // A HEAD reply still carries the Content-Length header but no body.
                        if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        [Fact]
        public async Task ProcessDownload_ReplacesAMismatchingInstaller()
        {
            // WinForms needs a display, so without DISPLAY the test returns early and passes
            // without running.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            // No form message loop runs here, so awaits inside the form must not return to it.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            byte[] installer = new byte[4096];
            // A fixed seed produces the same installer bytes on every run.
            new Random(1).NextBytes(installer);
            // A unique version name gives each run its own download folder, which is deleted
            // afterwards.
            string version = "test-" + Guid.NewGuid().ToString("N");
            using (var server = new InstallerServer(installer))
            using (var main = new Downloader.Main(new[] { version, server.Url + "installer.exe", server.Url + "installer.sha256", "/bin/true" }))
            {
                string folder = Path.Combine(main.GetDownloadPath(), version);
                Directory.CreateDirectory(folder);
                // "stale" does not match the served hash, so processDownload must fetch the
                // installer again and overwrite it.
                File.WriteAllText(Path.Combine(folder, "installer.exe"), "stale");
                try
                {
                    string path = await main.processDownload();

                    Assert.Equal(Path.Combine(folder, "installer.exe"), path);
                    Assert.Equal(installer, File.ReadAllBytes(path));
                    // Exactly one GET of the installer: the stale file caused one download and no
                    // retry.
                    Assert.Equal(1, server.Downloads);
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The next visible Confirm other than the one given, read on the form's own thread.
        /// </summary>
        private static Form NextConfirm(Form main, Form previous)
        {
            Form found = null;
            // Up to 1000 tries at 200 ms each, about 200 seconds; if no dialog appears, null is
            // returned.
            for (int i = 0; i < 1000 && found == null; i++)
            {
                Thread.Sleep(200);
                if (main.IsHandleCreated)
                {
                    // Application.OpenForms is read on the form's thread through Invoke, and the
                    // previous dialog is excluded so each call finds a new Confirm.
                    found = (Form)main.Invoke(new Func<Form>(() => Application.OpenForms.OfType<Downloader.Confirm>().FirstOrDefault(f => f != previous && f.Visible)));
                }
            }
            return found;
        }

        [Fact]
        public void Retry_AfterAFailedDownloadFetchesTheInstaller()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            byte[] installer = new byte[4096];
            new Random(2).NextBytes(installer);
            string version = "test-" + Guid.NewGuid().ToString("N");
            // The server starts in its failing state, so the first download gets a 503 and the
            // form shows a retry prompt.
            using (var server = new InstallerServer(installer) { Down = true })
            {
                Downloader.Main main = null;
                var ui = new Thread(() =>
                {
                    // The form's thread is set to en-US so the button text checked below is
                    // "Update now".
                    Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    main = new Downloader.Main(new[] { version, server.Url + "installer.exe", server.Url + "installer.sha256", "/bin/true" });
                    Application.Run(main);
                }) { IsBackground = true };
                // WinForms requires a single-threaded apartment on the thread that runs the
                // message loop.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Waits up to ten seconds for the form to be created on its thread before main is
                // used here.
                SpinWait.SpinUntil(() => main != null, 10000);
                string folder = Path.Combine(main.GetDownloadPath(), version);
                try
                {
                    Form try1 = NextConfirm(main, null);
                    // The server comes back before retry is clicked, so the second attempt
                    // succeeds.
                    server.Down = false;
                    // Retry, clicked as on the form: not in this thread's culture.
                    using (ExecutionContext.SuppressFlow()) main.Invoke(new Action(() => ((Button)try1.Controls["buttonYes"]).PerformClick()));

                    Form install = NextConfirm(main, try1);

                    Assert.Equal("Update now", install.Controls["buttonYes"].Text);
                    // The failed attempt is not counted because its 503 reply carried no
                    // installer.
                    Assert.Equal(1, server.Downloads);
                    Assert.Equal(installer, File.ReadAllBytes(Path.Combine(folder, "installer.exe")));
                    // The program would end here; this process goes on, so the progress worker is
                    // stopped before the form's thread ends.
                    var stopped = new ManualResetEventSlim();
                    main.bgworker.RunWorkerCompleted += (sender, e) => stopped.Set();
                    main.bgworker.CancelAsync();
                    stopped.Wait(10000);
                    // Application.ExitThread runs on the form's thread to end its message loop,
                    // and Join then waits up to ten seconds for the thread to finish.
                    main.Invoke(new Action(Application.ExitThread));
                    ui.Join(10000);
                }
                finally
                {
                    if (Directory.Exists(folder)) Directory.Delete(folder, true);
                }
            }
        }
    }
}
