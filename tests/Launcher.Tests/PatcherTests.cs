using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Models;
using Launcher.Services.Updater;
using Launcher.ViewModels;
using Launcher.Views;
using Xamarin.Forms;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class PatcherTests
    {
        /// <summary>
        /// Written with WriteAllText as UTF-8 with no byte-order mark, each 'x' takes one byte, so
        /// the file on disk is 3,000,000 bytes, the length the first test checks.
        /// </summary>
        static readonly string Big = new string('x', 3_000_000);

        /// <summary>
        /// Keys are host/folder/path under the server root; a.txt is in both the client and vanilla
        /// lists with different contents, so the tests can see which list wins.
        /// </summary>
        static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            ["patch.example/Client/a.txt"] = "client-a",
            ["patch.example/Client/Data/big.lib"] = Big,
            ["vanilla-patch.example/patch/b.txt"] = "vanilla-b",
            ["vanilla-patch.example/patch/a.txt"] = "vanilla-a-other",
        };

        /// <summary>
        /// Starts the app on the given install folder and returns the page with the view models
        /// bound to its update pane and server panel.
        /// </summary>
        static (GamePage, UpdateGameViewModel, ServerSelectionViewModel) Start(string install)
        {
            var page = (GamePage)StartApp(new SettingsModel { InstallationDirectory = install }).MainPage;
            return (page, (UpdateGameViewModel)Find<UpdateGameView>(page).BindingContext,
                (ServerSelectionViewModel)Find<ServerSelectView>(page).BindingContext);
        }

        /// <summary>
        /// Waits for the startup check to ask for an update, runs it, and waits until both the job
        /// text and the check result report success.
        /// </summary>
        static void Update(UpdateGameViewModel game)
        {
            WaitFor(() => game.GetCheckResultString == "Update required", "the check");
            game.UpdateCommand.Execute(null);
            WaitFor(() => game.CurrentJob == "Up to date!" && game.GetCheckResultString == "Up to date", "the update");
        }

        [Fact]
        public void UpdateFetchesBothListsWithProgressAndTheClientEntryWins()
        {
            StartServer(Files);
            var install = NewFolder();
            var (_, game, panel) = Start(install);
            var seen = new List<string>();
            // Records every change as Name=value, reading the value by reflection; the lock guards
            // the list because handlers may run off the test thread.
            game.PropertyChanged += (s, e) => { lock (seen) seen.Add(e.PropertyName + "=" + typeof(UpdateGameViewModel).GetProperty(e.PropertyName).GetValue(game)); };
            WaitFor(() => game.GetCheckResultString == "Update required", "the check");
            Assert.False(panel.LaunchEnabled);

            Update(game);
            // The client list's a.txt wins over the vanilla one with the same name.
            Assert.Equal("client-a", File.ReadAllText(Path.Combine(install, "a.txt")));
            Assert.Equal("vanilla-b", File.ReadAllText(Path.Combine(install, "b.txt")));
            Assert.Equal(Big.Length, new FileInfo(Path.Combine(install, "Data", "big.lib")).Length);
            lock (seen)
            {
                Assert.Contains(seen, s => s.StartsWith("SpeedKBs=") && s.EndsWith(" KB/s"));
                Assert.Contains(seen, s => s.StartsWith("TimeRemaining=(~"));
                Assert.Contains(seen, s => s.StartsWith("RemainingMBytes="));
                Assert.Contains(seen, s => s.StartsWith("ProgressSubPercentage=") && s != "ProgressSubPercentage=");
                Assert.Contains("ProgressTotalPercentage=100%", seen);
            }
            WaitFor(() => panel.LaunchEnabled, "the launch button");

            // A second start on the same folder must find nothing to fetch.
            var (_, _, nextPanel) = Start(install);
            WaitFor(() => !nextPanel.UpdateRequired, "the next start's check");
            // Application.Current now holds the app built by the second start, so its page is read
            // rather than the first one.
            Assert.Equal("Up to date", ((UpdateGameViewModel)Find<UpdateGameView>(Application.Current.MainPage).BindingContext).GetCheckResultString);
        }

        [Fact]
        public void CancelLeavesTheUpdatePausedAndALaterUpdateCompletes()
        {
            StartServer(Files);
            var (_, game, panel) = Start(NewFolder());
            WaitFor(() => game.GetCheckResultString == "Update required", "the check");
            game.UpdateCommand.Execute(null);
            // Cancelling right after starting; after a one-second pause the pane must read as
            // paused with an update still required, not as an error.
            game.CancelUpdateCommand.Execute(null);
            Thread.Sleep(1000);
            Assert.Equal("Update required", game.GetCheckResultString);
            Assert.False(game.IsUpdating);
            Assert.True(panel.UpdateRequired);
            Assert.False(panel.UpdateError);

            // A fresh update after the cancel must still run to completion.
            Update(game);
        }

        [Fact]
        public async Task VerifyFetchesWhatTheSizeCheckMisses()
        {
            StartServer(Files);
            var install = NewFolder();
            var (page, game, _) = Start(install);
            Update(game);
            // client-A has the same length as client-a, so only a content check tells them apart,
            // while the deleted big.lib is caught by any check.
            File.WriteAllText(Path.Combine(install, "a.txt"), "client-A");
            File.Delete(Path.Combine(install, "Data", "big.lib"));
            var settings = new GameUpdater.Settings
            {
                ClientDirectory = install,
                PatchHostUrl = "https://patch.example/Client/",
                PatchHostVanillaUrl = "https://vanilla-patch.example/patch/",
                PatchFileName = "manifest.json.7z",
                PatchFileNameVanilla = "PList.gz",
            };
            var updater = new GameUpdater(settings, null);
            await updater.StartUpdating(CancellationToken.None);
            // The plain update restored big.lib but left the edited a.txt alone, and now reports
            // nothing to update.
            Assert.Equal("client-A", File.ReadAllText(Path.Combine(install, "a.txt")));
            Assert.False(await updater.CheckAndReturnIfUpdateAvailable());

            // The verify command in the settings pane must restore both the deleted big.lib and
            // the original a.txt.
            File.Delete(Path.Combine(install, "Data", "big.lib"));
            ((SettingsViewModel)Find<SettingsView>(page).BindingContext).VerifyPhoenixCommand.Execute(null);
            WaitFor(() => File.Exists(Path.Combine(install, "Data", "big.lib")) && File.ReadAllText(Path.Combine(install, "a.txt")) == "client-a", "the verify");
        }

        [Fact]
        public void AMissingFolderIsInvalidUntilSettingsPointAtAnother()
        {
            StartServer(Files);
            // A path under a fresh folder that is never created.
            var (page, game, panel) = Start(Path.Combine(NewFolder(), "missing"));
            Thread.Sleep(1000);
            Assert.Equal("Invalid installation directory. Please check settings.", game.GetCheckResultString);
            // Checked as one tuple: error flag set, message "Invalid Path", launch disabled.
            Assert.Equal((true, "Invalid Path", false), (panel.UpdateError, panel.UpdateErrorMessage, panel.LaunchEnabled));

            var settings = (SettingsViewModel)Find<SettingsView>(page).BindingContext;
            settings.InstallationDirectory = NewFolder();
            settings.OnSaveButton.Execute(null);
            // Saving a valid folder starts a new check, which must also clear the panel's error
            // message.
            WaitFor(() => game.GetCheckResultString == "Update required" && panel.UpdateErrorMessage == null, "the recheck to clear Invalid Path");
            Assert.Equal((true, false), (panel.UpdateRequired, panel.UpdateError));
        }

        [Fact]
        public void AStoppedServerGivesAPatchServerError()
        {
            // With no server running, requests through the proxy port fail.
            StopServer();
            var (page, game, panel) = Start(NewFolder());
            WaitFor(() => game.GetCheckResultString.StartsWith("Patch server error: ") && panel.UpdateError, "the check's error");
            var updated = false;
            // Records whether IsUpdating was ever true, since the update can start and fail
            // between two polls.
            game.PropertyChanged += (s, e) => updated |= game.IsUpdating;
            game.UpdateCommand.Execute(null);
            WaitFor(() => updated && !game.IsUpdating && game.GetCheckResultString.StartsWith("Patch server error: "), "the update's error");
            Assert.True(panel.UpdateError);
            // The launcher's own update check fails too and reports through the recording error
            // service.
            WaitFor(() => Errors.Any(e => e.StartsWith("Error: ")), "the launcher update's error");
            // The errors leave the game page in place.
            Assert.Same(page, Application.Current.MainPage);
        }
    }
}
