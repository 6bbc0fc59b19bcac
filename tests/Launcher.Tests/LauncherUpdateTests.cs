using System;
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
    public class LauncherUpdateTests
    {
        [Fact]
        public void ANewerLauncherIsFetchedAndOffersARestart()
        {
            var fetched = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher-update.txt");
            // Deleting first stops a file left by an earlier run from passing the content check.
            File.Delete(fetched);
            StartServer(new Dictionary<string, string> { ["patch.example/Launcher/launcher-update.txt"] = "new build" });
            try
            {
                var page = (GamePage)StartApp(new SettingsModel()).MainPage;
                var modal = Find<LauncherUpdateView>(page);
                var modalModel = (LauncherUpdateModalViewModel)modal.BindingContext;
                WaitFor(() => modal.IsVisible && modalModel.LauncherUpdateFinished, "the launcher update");
                Assert.Equal("new build", File.ReadAllText(fetched));
                var buttons = Descendants(modal).OfType<Button>().ToList();
                Assert.False(buttons.Single(b => b.Text == "Later...").IsVisible);
                Assert.True(buttons.Single(b => b.Text == "Restart Launcher").IsVisible);

                // Postponing hides the modal and leaves the footer button as the way back to it.
                modalModel.PostponeCommand.Execute(null);
                Assert.False(modal.IsVisible);
                var footer = Descendants(page).OfType<Button>().Single(b => b.Text == "update available");
                Assert.True(footer.IsVisible);
                footer.Command.Execute(null);
                Assert.True(modal.IsVisible);

                // RestartCount only ever grows across tests, so the check compares it with the
                // value taken just before the command.
                var restarts = RestartCount;
                modalModel.RestartCommand.Execute(null);
                Assert.True(RestartCount > restarts);
            }
            finally
            {
                // Later tests' pages must not fetch it again.
                StopServer();
                File.Delete(fetched);
            }
        }
    }
}
