using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Launcher;
using Launcher.Models;
using Launcher.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    /// <summary>
    /// The headless platform with recording platform services, and the stand-in patch server.
    /// </summary>
    public static class TestPlatform
    {
        /// <summary>
        /// Messages the launcher showed through the error service; StartApp empties it so each
        /// start sees only its own.
        /// </summary>
        public static readonly ConcurrentQueue<string> Errors = new ConcurrentQueue<string>();
        /// <summary>
        /// CloseCount and RestartCount only grow and are incremented with Interlocked; Running and
        /// LoggedIn are read by the fakes below.
        /// </summary>
        public static int CloseCount;
        public static bool Running;
        public static bool LoggedIn = true;
        public static int RestartCount;
        public static readonly List<string> OpenedUris = new List<string>();
        /// <summary>
        /// Chosen once per test run and shared by the proxy setting and every server run.
        /// </summary>
        public static readonly int ProxyPort = FreePort();
        public static string RepoRoot { get; } = FindRepoRoot();
        static Process _server;
        /// <summary>
        /// Folder of the first server run, whose certificate and key are copied into every later
        /// run.
        /// </summary>
        static string _certificateRoot;

        /// <summary>
        /// Runs before any member is used, so the proxy and services are in place before the first
        /// App is built.
        /// </summary>
        static TestPlatform()
        {
            // Sends HttpClient requests that use the default proxy to the patch server on
            // ProxyPort.
            HttpClient.DefaultProxy = new WebProxy($"http://127.0.0.1:{ProxyPort}");
            HeadlessHost.HeadlessPlatform.Init();
            DependencyService.Register<IErrorMessage, RecordingErrorMessage>();
            DependencyService.Register<ICloseApplication, RecordingCloser>();
            DependencyService.Register<IAccount, SettableAccount>();
            DependencyService.Register<IManageProcesses, FakeProcesses>();
            DependencyService.Register<IOpenUri, RecordingOpener>();
        }

        /// <summary>
        /// Starts the launcher as its head does, after dropping what earlier tests left behind.
        /// </summary>
        public static App StartApp(SettingsModel settings = null)
        {
            // With null, the settings already stored stay as they are.
            if (settings != null)
                new JsonSettings().Save(settings);
            // A collection, finalizers, then another collection, so objects left from earlier apps
            // that finalization releases are gone before the new App is built.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            while (Errors.TryDequeue(out _)) { }
            // Builds the App under the main-thread lock, as the host program does.
            lock (HeadlessHost.HeadlessPlatform.MainThread)
                return new App();
        }

        /// <summary>
        /// Depth-first walk of logical children, each parent before its children; the root itself
        /// is not returned.
        /// </summary>
        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// First match in that walk; First throws if there is none.
        /// </summary>
        public static T Find<T>(Element root) where T : Element => Descendants(root).OfType<T>().First();

        /// <summary>
        /// Polls every 50 ms; with the default 20 seconds that is about 400 checks before the
        /// TimeoutException names what was awaited.
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static string NewFolder()
        {
            // A unique folder under the temp path, created empty.
            var path = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Runs stubs/patch-server on root (files given as host/folder/path => content), all runs
        /// with the first run's certificate, which the current user's root store trusts until exit.
        /// </summary>
        public static void StartServer(IDictionary<string, string> files)
        {
            // Only one server runs at a time.
            StopServer();
            var root = NewFolder();
            // The three host folders exist even when no file is given for them.
            foreach (var host in new[] { "patch.example/Client", "patch.example/Launcher", "vanilla-patch.example/patch" })
                Directory.CreateDirectory(Path.Combine(root, host));
            foreach (var file in files)
            {
                var path = Path.Combine(root, file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }
            // Later runs reuse the first run's certificate and key, so the one certificate trusted
            // in Trust stays valid.
            if (_certificateRoot != null)
                foreach (var name in new[] { "patch-server.pem", "patch-server.key" })
                    File.Copy(Path.Combine(_certificateRoot, name), Path.Combine(root, name));
            // serve.py gets the root folder and the proxy port as its arguments.
            var info = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add(Path.Combine(RepoRoot, "stubs", "patch-server", "serve.py"));
            info.ArgumentList.Add(root);
            info.ArgumentList.Add(ProxyPort.ToString());
            _server = Process.Start(info);
            // Standard error is read in the background so the server cannot block on a full pipe.
            _server.BeginErrorReadLine();
            // Blocks until the server's first output line, which must start with "Serving", so the
            // server is ready before the test goes on.
            Assert.StartsWith("Serving", _server.StandardOutput.ReadLine());
            // Only the first run's certificate is trusted; it is read from that run's root, where
            // the server has placed it by the time it reports Serving.
            if (_certificateRoot == null)
                Trust(_certificateRoot = root);
        }

        static void Trust(string root)
        {
            var certificate = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(root, "patch-server.pem")));
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            // The certificate is taken out of the store again when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => store.Remove(certificate);
        }

        public static void StopServer()
        {
            if (_server == null)
                return;
            // Waiting for the exit frees the port before the next run binds it.
            _server.Kill();
            _server.WaitForExit();
            _server = null;
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port, which is read back and released.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Walks up from the build output until it finds a folder holding stubs.
        /// </summary>
        static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }

        class RecordingErrorMessage : IErrorMessage
        {
            public void ShowError(string message) => Errors.Enqueue(message);
        }

        class RecordingCloser : ICloseApplication
        {
            public void CloseApplication() => Interlocked.Increment(ref CloseCount);
        }

        class SettableAccount : IAccount
        {
            public bool IsLoggedIn() => LoggedIn;
        }

        /// <summary>
        /// IsAlreadyRunning answers from Running; UpdateRestart only counts the call.
        /// </summary>
        class FakeProcesses : IManageProcesses
        {
            public bool IsAlreadyRunning() => Running;
            public void UpdateRestart() => Interlocked.Increment(ref RestartCount);
        }

        class RecordingOpener : IOpenUri
        {
            public void OpenUri(string uri) => OpenedUris.Add(uri);
        }
    }
}
