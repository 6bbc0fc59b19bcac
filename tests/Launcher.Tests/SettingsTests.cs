/*
 * Drives the settings modal through its view model: saving, discarding, choosing a folder, the
 * manual resolution box and opening the client's ini. Every test opens the modal with the
 * navigation pane's Settings button, and checks stored values by loading them again through a new
 * JsonSettings.
 */
using System;
using System.IO;
using System.Linq;
using Launcher.Controls;
using Launcher.Models;
using Launcher.Services;
using Launcher.ViewModels;
using Launcher.Views;
using Xamarin.Forms;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Starts the app, saving the settings unless null, checks that the modal starts hidden,
        /// and opens it through the Settings button.
        /// </summary>
        static (GamePage, SettingsView, SettingsViewModel) OpenSettings(SettingsModel saved)
        {
            var page = (GamePage)StartApp(saved).MainPage;
            var modal = Find<SettingsView>(page);
            Assert.False(modal.IsVisible);
            var settingsButton = Descendants(Find<NavigationView>(page)).OfType<Button>().Single(b => b.Text == "Settings");
            settingsButton.Command.Execute(null);
            Assert.True(modal.IsVisible);
            return (page, modal, (SettingsViewModel)modal.BindingContext);
        }

        [Fact]
        public void SavePersistsTheEditsAndClosesTheModal()
        {
            var folder = NewFolder();
            var (_, modal, settings) = OpenSettings(new SettingsModel());
            settings.InstallationDirectory = folder;
            settings.FullscreenChecked = true;
            settings.BorderlessChecked = true;
            settings.SmoothCameraChecked = true;
            settings.AllowMultipleInstances = true;
            settings.ResolutionValue = 1280;
            settings.OnSaveButton.Execute(null);
            Assert.False(modal.IsVisible);

            // A fresh JsonSettings reads from storage, so this shows the values were written out,
            // not just held in the view model.
            var stored = new JsonSettings().Load();
            Assert.Equal((folder, true, true, true, 1280, true),
                (stored.InstallationDirectory, stored.Fullscreen, stored.Borderless, stored.SmoothCamera, stored.Resolution, stored.AllowMultipleInstances));
            // null keeps the stored settings, so the reopened modal shows what was saved;
            // resolution 1280 maps to list index 3.
            var (_, _, reopened) = OpenSettings(null);
            Assert.Equal((folder, 3, true), (reopened.InstallationDirectory, reopened.ResolutionsListSelectedIndex, reopened.FullscreenChecked));
        }

        [Fact]
        public void DiscardPutsBackTheSavedValuesAndClosesTheModal()
        {
            var (_, modal, settings) = OpenSettings(new SettingsModel { Resolution = 1920 });
            settings.FullscreenChecked = true;
            settings.ResolutionValue = 1600;
            // Discard puts back Resolution 1920, which is list index 0, and nothing reaches
            // storage, where Fullscreen stays false.
            settings.OnDiscardButton.Execute(null);
            Assert.False(modal.IsVisible);
            Assert.Equal((false, 1920, 0), (settings.FullscreenChecked, settings.ResolutionValue, settings.ResolutionsListSelectedIndex));
            Assert.False(new JsonSettings().Load().Fullscreen);
        }

        [Fact]
        public void TheFolderChooserReportsEachKindOfFolder()
        {
            var (_, modal, settings) = OpenSettings(new SettingsModel());
            var chooser = Find<FolderChooser>(modal);
            Assert.Equal("Change", chooser.Text);
            // A path inside a fresh folder that does not exist.
            chooser.OnFolderPathChangedCommand.Execute(Path.Combine(NewFolder(), "missing"));
            Assert.Equal("Error: Path does not exist.", settings.InstallPathError);
            // Trimming the trailing '/' gives the launcher's own folder, which is refused.
            chooser.OnFolderPathChangedCommand.Execute(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            Assert.Equal("Error: Path cannot be the root folder of the Launcher.", settings.InstallPathError);
            var good = NewFolder();
            chooser.OnFolderPathChangedCommand.Execute(good);
            // A valid folder clears the error to an empty string and becomes the chooser's path.
            Assert.Equal("", settings.InstallPathError);
            Assert.Equal(good, chooser.FolderPath);
        }

        [Fact]
        public void AManualResolutionThatIsNotANumberSaves1024()
        {
            var (_, _, settings) = OpenSettings(new SettingsModel { Resolution = 1440 });
            // 1440 is shown in the manual box, not picked from the list.
            Assert.Equal((true, "1440"), (settings.ManualResolutionChecked, settings.ManualResolutionValue));
            settings.FullscreenChecked = true;
            settings.OnSaveButton.Execute(null);
            Assert.Equal(1440, new JsonSettings().Load().Resolution);
            // A manual value that is not a number saves as 1024, after which the manual box is
            // unchecked and the list selects index 5.
            settings.ManualResolutionValue = "wide";
            settings.OnSaveButton.Execute(null);
            Assert.Equal(1024, new JsonSettings().Load().Resolution);
            Assert.Equal((false, 5), (settings.ManualResolutionChecked, settings.ResolutionsListSelectedIndex));
        }

        [Fact]
        public void EditIniOpensTheClientConfigInTheInstallFolder()
        {
            var folder = NewFolder();
            var (_, _, settings) = OpenSettings(new SettingsModel { InstallationDirectory = folder });
            // OpenedUris is shared by all tests, so it is cleared before the check.
            OpenedUris.Clear();
            settings.OnEditIniButton.Execute(null);
            Assert.Equal(Path.Combine(folder, "Mir2Config.ini"), OpenedUris.Single());
        }
    }
}
