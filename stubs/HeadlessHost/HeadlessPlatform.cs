// Stand-in for the Xamarin.Forms desktop platform: headless platform services, system resources
// and the platform's dialog, quit and sign-in services, so that the launcher's code runs without
// a window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessHost
{
    public static class HeadlessPlatform
    {
        /// <summary>
        /// Held by whoever runs as the main thread: the head while it builds App, and each
        /// main-thread call, so these run one at a time as on a UI thread.
        /// </summary>
        public static readonly object MainThread = new object();

        /// <summary>
        /// Sets Device.PlatformServices and registers the platform's services; call before App.
        /// </summary>
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IErrorMessage, StandardErrorMessage>();
            DependencyService.Register<ICloseApplication, ProcessCloser>();
            DependencyService.Register<IAccount, SignedInAccount>();
        }
    }

    class PlatformServices : IPlatformServices
    {
        // A call runs at once on the caller's thread, once the main thread is free.
        public bool IsInvokeRequired => false;
        public void BeginInvokeOnMainThread(Action action)
        {
            lock (HeadlessPlatform.MainThread)
                action();
        }
        public Ticker CreateTicker() => new TimerTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small or NamedSize.Caption => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            NamedSize.Header => 22,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 18,
            _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new HttpClient().GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Console.WriteLine("Open " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }
        public string RuntimePlatform => "Headless";
        public void QuitApplication() => Environment.Exit(0);
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(100, widthConstraint), Math.Min(20, heightConstraint)));
    }

    class TimerTicker : Ticker
    {
        Timer _timer;
        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 0, 16);
        protected override void DisableTimer() => _timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// The platform's error dialog: writes the message to standard error.
    /// </summary>
    class StandardErrorMessage : IErrorMessage
    {
        public void ShowError(string message) => Console.Error.WriteLine(message);
    }

    class ProcessCloser : ICloseApplication
    {
        public void CloseApplication() => Environment.Exit(0);
    }

    /// <summary>
    /// The game portal's sign-in service is not rebuilt: the user counts as signed in.
    /// </summary>
    class SignedInAccount : IAccount
    {
        public bool IsLoggedIn() => true;
    }
}
