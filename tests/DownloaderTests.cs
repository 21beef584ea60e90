using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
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
            public readonly string Url;
            public int Downloads;

            public InstallerServer(byte[] installer)
            {
                int port = new Random().Next(20000, 40000);
                Url = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(Url);
                listener.Start();
                string hash = BitConverter.ToString(SHA256.Create().ComputeHash(installer)).Replace("-", "");
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = listener.GetContext(); } catch { return; }
                        byte[] body = context.Request.Url.AbsolutePath.EndsWith(".sha256") ? System.Text.Encoding.ASCII.GetBytes(hash) : installer;
                        if (context.Request.HttpMethod == "GET" && body == installer) Interlocked.Increment(ref Downloads);
                        context.Response.ContentLength64 = body.Length;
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
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            // No form message loop runs here, so awaits inside the form must not return to it.
            System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
            byte[] installer = new byte[4096];
            new Random(1).NextBytes(installer);
            string version = "test-" + Guid.NewGuid().ToString("N");
            using (var server = new InstallerServer(installer))
            using (var main = new Downloader.Main(new[] { version, server.Url + "installer.exe", server.Url + "installer.sha256", "/bin/true" }))
            {
                string folder = Path.Combine(main.GetDownloadPath(), version);
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "installer.exe"), "stale");
                try
                {
                    string path = await main.processDownload();

                    Assert.Equal(Path.Combine(folder, "installer.exe"), path);
                    Assert.Equal(installer, File.ReadAllBytes(path));
                    Assert.Equal(1, server.Downloads);
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
