/*
 * Runs an update server on a random loopback port with HttpListener and points
 * CheckForNewVersion.UpdateServerBaseAddress at its /files/ folder, so each test controls the
 * version files and installer the checker fetches. The constructor starts the listener and leaves
 * Serve answering requests in the background. Each test fills versionFiles before calling the
 * checker. Dispose closes the listener, which ends Serve.
 */
using System.Net;
using System.Reflection;
using Utilities;

namespace Tests
{
    /// <summary>
    /// An update server on 127.0.0.1: version files under /files/, installers under /installers/.
    /// </summary>
    public sealed class CheckForNewVersionTests : IDisposable
    {
        readonly HttpListener listener = new();
        readonly string root;
        readonly Dictionary<string, string> versionFiles = new();
        /// <summary>
        /// Bytes 0 to 249999, each cut to a byte so the content repeats 0 to 255; the first test
        /// expects more than one progress report while it downloads.
        /// </summary>
        readonly byte[] installer = Enumerable.Range(0, 250000).Select(i => (byte)i).ToArray();

        /// <summary>
        /// Keeps every progress value in order, so a test can check how many came and that the last
        /// was 1.0.
        /// </summary>
        class Recorder : IProgress<double>
        {
            public readonly List<double> Reports = new();
            public void Report(double value) => Reports.Add(value);
        }

        public CheckForNewVersionTests()
        {
            // Tries random ports from 20000 to 59999 until Start succeeds; Clear drops a failed
            // port's prefix. The when filter stops catching after ten failures, so an eleventh
            // failure throws out of the constructor.
            int port = 0;
            for (int tries = 0; !listener.IsListening; tries++)
            {
                port = Random.Shared.Next(20000, 60000);
                listener.Prefixes.Clear();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                try { listener.Start(); } catch (HttpListenerException) when (tries < 10) { }
            }
            root = $"http://127.0.0.1:{port}/";
            CheckForNewVersion.UpdateServerBaseAddress = root + "files/";
            _ = Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose closes the listener, and the catch ends the
                // loop.
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                string path = ctx.Request.Url.AbsolutePath;
                byte[] body = null;
                // path[7..] strips "/files/", so "/files/new.txt" looks up "new.txt".
                if (path.StartsWith("/files/") && versionFiles.TryGetValue(path[7..], out var text)) body = System.Text.Encoding.ASCII.GetBytes(text);
                else if (path == "/installers/Setup.exe") body = installer;
                // Any other path, such as /installers/Gone.exe, answers 404.
                if (body == null) ctx.Response.StatusCode = 404;
                else
                {
                    ctx.Response.ContentLength64 = body.Length;
                    // A HEAD request gets the Content-Length but no body.
                    if (ctx.Request.HttpMethod != "HEAD") await ctx.Response.OutputStream.WriteAsync(body);
                }
                ctx.Response.Close();
            }
        }

        static string RunningVersion => (Assembly.GetEntryAssembly()?.GetName() ?? typeof(CheckForNewVersion).Assembly.GetName()).Version.ToString();

        [Fact]
        public async Task NewVersionIsFoundAfterAFailedCheckAndDownloadedWithProgress()
        {
            // same.txt names the running version and ends lines with \n; new.txt names a higher
            // one and ends lines with \r\n.
            versionFiles["same.txt"] = RunningVersion + "\n" + root + "installers/Setup.exe\n";
            versionFiles["new.txt"] = "99.1.0.0\r\n" + root + "installers/Setup.exe\r\n";

            Assert.False(await CheckForNewVersion.NewVersionAvailableAsync("same.txt"));
            Assert.True(await CheckForNewVersion.NewVersionAvailableAsync("new.txt"));

            var progress = new Recorder();
            // No address is passed, so the download relies on the installer URL from the preceding
            // check that found a new version.
            var (started, message) = await CheckForNewVersion.DownloadAndInstallNewVersionAsync(progress);

            Assert.True(progress.Reports.Count > 1);
            Assert.Equal(1.0, progress.Reports[^1]);
            // An installer without a valid signature is deleted and never started.
            Assert.False(started);
            Assert.Equal("Installer signature is not valid", message);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Setup.exe")));
        }

        [Fact]
        public async Task InstallerThatAnswers404IsNoNewVersion()
        {
            versionFiles["gone.txt"] = "99.1.0.0\n" + root + "installers/Gone.exe\n";

            // The version is higher, but the installer URL answers 404, so no new version is
            // reported.
            Assert.False(await CheckForNewVersion.NewVersionAvailableAsync("gone.txt"));
        }

        public void Dispose() => listener.Close();
    }
}
