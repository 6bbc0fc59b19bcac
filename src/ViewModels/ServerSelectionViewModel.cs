/*
 * Works out the flags behind LaunchEnabled and performs the launch. Sign-in is read once from the
 * registered IAccount when the model is built. The update flags follow messages whose sender is
 * UpdateGameViewModel. GameAlreadyRunning is set when the client process starts and cleared when
 * it exits. Launching first rewrites the client's ini from the saved settings, then starts the
 * client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using IniParser;
using IniParser.Model;
using Launcher.Models;
using Launcher.Services;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
    /// <summary>
    /// Follows the client update and the sign-in state to tell whether the client may be launched.
    /// PropertyChanged.Fody weaves change notification into the auto-properties, LaunchEnabled
    /// included.
    /// </summary>
    public class ServerSelectionViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public List<ServerModel> AvailableServers { get; } = new List<ServerModel>
        {
            new ServerModel { Name = "Phoenix", Description = "Live server" },
            new ServerModel { Name = "Dragon (PTR)", Description = "Public test realm [unavailable]" },
        };
        public string LaunchButtonText { get; set; } = "Launch";
        public ICommand LaunchCommand { get; set; }
        // Holds until the first update check answers.
        public bool UpdateRequired { get; set; } = true;
        public bool GameAlreadyRunning { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool UpdateError { get; set; }
        public string UpdateErrorMessage { get; set; }
        public bool LaunchEnabled => IsLoggedIn && !GameAlreadyRunning && !UpdateRequired && !UpdateError;

        public ServerSelectionViewModel()
        {
            // With no IAccount registered, Get returns null and the user counts as signed out.
            IsLoggedIn = DependencyService.Get<IAccount>()?.IsLoggedIn() ?? false;

            MessagingCenter.Subscribe<UpdateGameViewModel>(this, UpdateGameViewModel.Events.UpdateAvailable, model => SetUpdateRequiredAndClearError(true));
            MessagingCenter.Subscribe<UpdateGameViewModel>(this, UpdateGameViewModel.Events.UpdateStarted, model => SetUpdateRequiredAndClearError(true));
            // Pausing marks an update as needed again but leaves any earlier error in place.
            MessagingCenter.Subscribe<UpdateGameViewModel>(this, UpdateGameViewModel.Events.UpdatePaused, model => UpdateRequired = true);
            MessagingCenter.Subscribe<UpdateGameViewModel>(this, UpdateGameViewModel.Events.UpdateCompleted, model => SetUpdateRequiredAndClearError(false));
            MessagingCenter.Subscribe<UpdateGameViewModel, string>(this, UpdateGameViewModel.Events.UpdateError, (model, message) =>
            {
                UpdateError = true;
                UpdateErrorMessage = message;
                // UpdateRequired is cleared, yet UpdateError alone keeps LaunchEnabled false until
                // an available, started or completed message clears it.
                UpdateRequired = false;
            });

            LaunchCommand = new Command(Launch);
        }

        void SetUpdateRequiredAndClearError(bool updateRequired)
        {
            UpdateRequired = updateRequired;
            UpdateError = false;
            UpdateErrorMessage = null;
        }

        /// <summary>
        /// Writes the launcher's options into the [Graphics] section of Mir2Config.ini, keeping
        /// its other lines, then starts the client in the installation directory.
        /// </summary>
        void Launch()
        {
            // Settings are reloaded on every launch, so changes saved since startup apply; a null
            // InstallationDirectory makes Path.Combine throw, which the catch reports.
            var settings = DependencyService.Get<ISettings>().Load();
            var directory = settings.InstallationDirectory;
            try
            {
                var iniPath = Path.Combine(directory, "Mir2Config.ini");
                var parser = new FileIniDataParser();
                // Without an existing file, a new ini is written holding only the Graphics
                // section.
                var ini = File.Exists(iniPath) ? parser.ReadFile(iniPath) : new IniData();
                // Makes sure the section exists before the indexer writes into it.
                ini.Sections.AddSection("Graphics");
                // Booleans are written as True or False, and Resolution as a plain number such as
                // 1024.
                ini["Graphics"]["Fullscreen"] = settings.Fullscreen.ToString();
                ini["Graphics"]["Borderless"] = settings.Borderless.ToString();
                ini["Graphics"]["Resolution"] = settings.Resolution.ToString();
                ini["Graphics"]["SmoothCamera"] = settings.SmoothCamera.ToString();
                parser.WriteFile(iniPath, ini);

                // UseShellExecute false starts the executable directly; EnableRaisingEvents is
                // needed for Exited to fire.
                var client = new Process
                {
                    StartInfo = new ProcessStartInfo(Path.Combine(directory, "Client.exe")) { WorkingDirectory = directory, UseShellExecute = false },
                    EnableRaisingEvents = true
                };
                // Exited arrives on another thread, so the flag is cleared on the main thread,
                // where bindings read it.
                client.Exited += (sender, e) => Device.BeginInvokeOnMainThread(() => GameAlreadyRunning = false);
                // Set before Start so LaunchEnabled turns false at once; if Start throws, the
                // catch clears it again.
                GameAlreadyRunning = true;
                client.Start();
            }
            catch (Exception e)
            {
                GameAlreadyRunning = false;
                // Any failure, from the ini write to starting the client, reaches the user only as
                // the exception's message.
                DependencyService.Get<IErrorMessage>().ShowError(e.Message);
            }
        }
    }
}
