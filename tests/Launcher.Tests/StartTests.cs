/*
 * Checks how the launcher starts: a second copy is refused unless settings allow several, an
 * exception while building is shown and logged, and the same refusal holds when the HeadlessHost
 * program runs as separate processes. The in-process tests steer the launcher through
 * TestPlatform's static flags and service registrations and put them back in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Launcher.Models;
using Launcher.Services;
using Launcher.Views;
using Xamarin.Forms;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class StartTests
    {
        const string AlreadyRunning = "An instance of the launcher is already running. You can disable this check in settings.";

        [Fact]
        public void SecondCopyIsRefusedUnlessTheSettingsAllowSeveral()
        {
            try
            {
                // Running is what the fake process service reports, so the launcher sees another
                // copy as already running.
                Running = true;
                var closes = CloseCount;
                var refused = StartApp(new SettingsModel { AllowMultipleInstances = false });
                // The refused start builds no page, shows the message and asks to close exactly
                // once.
                Assert.Null(refused.MainPage);
                Assert.Contains(AlreadyRunning, Errors);
                Assert.Equal(closes + 1, CloseCount);

                var allowed = StartApp(new SettingsModel { AllowMultipleInstances = true });
                Assert.IsType<GamePage>(allowed.MainPage);
                // Allowing several instances builds the page without a further close.
                Assert.Equal(closes + 1, CloseCount);
            }
            finally
            {
                Running = false;
            }
        }

        [Fact]
        public void AnExceptionWhileBuildingIsShownAndLogged()
        {
            // Swapping in BrokenSettings makes loading the settings throw while the app builds.
            DependencyService.Register<ISettings, BrokenSettings>();
            try
            {
                var app = StartApp();
                Assert.Null(app.MainPage);
                Assert.Contains(Errors, e => e.StartsWith("Unexpected Error: "));
                // ReadShared opens the log for shared read and write, so it can be read while the
                // logger may still hold it open.
                WaitFor(() => ReadShared(ErrorLogger.LogPath).Contains("Uncaught Exception"), "the log entry");
            }
            finally
            {
                // Puts back the settings service that the other tests use.
                DependencyService.Register<ISettings, JsonSettings>();
            }
        }

        [Fact]
        public void TheHostStartsTheLauncherAndASecondHostIsRefused()
        {
            // The HeadlessHost build from the test output folder, run as separate processes.
            var host = Path.Combine(AppContext.BaseDirectory, "HeadlessHost");
            // These saved settings forbid a second instance.
            new JsonSettings().Save(new SettingsModel { AllowMultipleInstances = false });
            using var first = Run(host);
            try
            {
                // The host prints the page name once it has built the app.
                Assert.Equal("Showing GamePage", first.StandardOutput.ReadLine());
                using var second = Run(host);
                // The refused copy must exit by itself within 30 seconds, with the message on
                // standard error and nothing on standard output.
                Assert.True(second.WaitForExit(30000));
                Assert.Contains(AlreadyRunning, second.StandardError.ReadToEnd());
                Assert.Equal("", second.StandardOutput.ReadToEnd());

                // Once several instances are allowed, a third copy starts alongside the first.
                new JsonSettings().Save(new SettingsModel { AllowMultipleInstances = true });
                using var third = Run(host);
                Assert.Equal("Showing GamePage", third.StandardOutput.ReadLine());
                third.Kill();
            }
            finally
            {
                first.Kill();
            }
        }

        /// <summary>
        /// UseShellExecute must be false for the two streams to be redirected.
        /// </summary>
        static Process Run(string path) => Process.Start(new ProcessStartInfo(path)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        });

        /// <summary>
        /// Returns an empty string until the log exists, so WaitFor keeps polling.
        /// </summary>
        static string ReadShared(string path)
        {
            if (!File.Exists(path))
                return "";
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        /// <summary>
        /// A settings service whose Load always throws.
        /// </summary>
        class BrokenSettings : ISettings
        {
            public SettingsModel Load() => throw new IOException("settings unreadable");
            public void Save(SettingsModel model) { }
        }
    }
}
