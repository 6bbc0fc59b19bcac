/*
 * Checks the server panel: launching writes the chosen options into the client's ini and starts
 * the client, a signed-out user cannot launch, and tapping a server row moves the highlight. Each
 * test starts an empty patch server so the startup check finds nothing to fetch, then waits for
 * that check before touching the panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Launcher.Models;
using Launcher.ViewModels;
using Launcher.Views;
using Xamarin.Forms;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class ServerPanelTests
    {
        /// <summary>
        /// Waits until UpdateRequired is false, so LaunchEnabled reflects the login and running
        /// state rather than a pending update.
        /// </summary>
        static (ServerSelectView, ServerSelectionViewModel) Start(SettingsModel settings)
        {
            StartServer(new Dictionary<string, string>());
            var view = Find<ServerSelectView>(StartApp(settings).MainPage);
            var panel = (ServerSelectionViewModel)view.BindingContext;
            WaitFor(() => !panel.UpdateRequired, "the check");
            return (view, panel);
        }

        /// <summary>
        /// Single throws unless exactly one label has the text, so this also checks that the
        /// message appears once.
        /// </summary>
        static bool Shows(Element view, string text) =>
            Descendants(view).OfType<Label>().Single(l => l.Text == text).IsVisible;

        [Fact]
        public void LaunchWritesTheOptionsIntoTheIniAndStartsTheClient()
        {
            var install = NewFolder();
            // Copies the stub client from the repository's stubs folder into the install folder.
            File.Copy(Path.Combine(RepoRoot, "stubs", "game-client", "Client.exe"), Path.Combine(install, "Client.exe"));
            // Existing keys must survive; Fullscreen starts as False so the test can see it
            // rewritten to True.
            File.WriteAllText(Path.Combine(install, "Mir2Config.ini"), "[Network]\nServer = phoenix\n\n[Graphics]\nFullscreen = False\nGamma = 2\n");
            var (view, panel) = Start(new SettingsModel { InstallationDirectory = install, Fullscreen = true, SmoothCamera = true, Resolution = 1280 });
            Assert.True(panel.LaunchEnabled);

            // Right after launch the panel marks the game as running, disables launching and shows
            // the running message.
            panel.LaunchCommand.Execute(null);
            Assert.True(panel.GameAlreadyRunning);
            Assert.False(panel.LaunchEnabled);
            Assert.True(Shows(view, "Game is already running. "));
            var log = Path.Combine(install, "client-run.log");
            // Polls until the client's log exists and has got as far as Resolution.
            WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Resolution"), "the client's log");
            var text = File.ReadAllText(log);
            Assert.Contains("Client started in " + install, text);
            // Keys missing from the ini (Borderless, Resolution, SmoothCamera) must be added, with
            // Borderless written as False because the settings leave it unset.
            foreach (var line in new[] { "[Network]", "Server = phoenix", "Gamma = 2", "Fullscreen = True", "Borderless = False", "Resolution = 1280", "SmoothCamera = True" })
                Assert.Contains(line, text);
            // Once the client exits, launching is enabled again.
            WaitFor(() => !panel.GameAlreadyRunning, "the client to exit");
            Assert.True(panel.LaunchEnabled);
        }

        [Fact]
        public void ASignedOutUserCannotLaunch()
        {
            // LoggedIn is what the fake account service reports; finally sets it back so later
            // tests see a signed-in user.
            LoggedIn = false;
            try
            {
                var (view, panel) = Start(new SettingsModel { InstallationDirectory = NewFolder() });
                Assert.False(panel.LaunchEnabled);
                Assert.True(Shows(view, "You are not logged in. "));
            }
            finally
            {
                LoggedIn = true;
            }
        }

        [Fact]
        public void TappingAServerRowHighlightsItsNameAlone()
        {
            var (view, _) = Start(new SettingsModel { InstallationDirectory = NewFolder() });
            // Each child of the Root layout is a Grid whose first child is the server's name
            // label.
            var rows = view.FindByName<StackLayout>("Root").Children.Cast<Grid>().ToList();
            var names = rows.Select(r => (Label)r.Children[0]).ToList();
            Assert.Equal(new[] { "Phoenix", "Dragon (PTR)" }, names.Select(n => n.Text));
            ((TapGestureRecognizer)rows[1].GestureRecognizers[0]).Command.Execute(null);
            Assert.Equal(new[] { Color.Transparent, Color.FromHex("B49D66") }, names.Select(n => n.BackgroundColor));
            ((TapGestureRecognizer)rows[0].GestureRecognizers[0]).Command.Execute(null);
            Assert.Equal(new[] { Color.FromHex("B49D66"), Color.Transparent }, names.Select(n => n.BackgroundColor));
        }
    }
}
