/*
 * Backs a settings screen for the launcher. It loads a SettingsModel through the ISettings
 * service, copies it into bindable properties, and writes the edited values back when saving. Each
 * command runs its work on the main thread and announces it through MessagingCenter, using the
 * strings in Events. InitializeUI is the one path that refreshes the properties from _model; it
 * runs at construction, after a save and after a discard. An invalid folder only sets
 * InstallPathError text and does not stop a save.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Xamarin.Forms;
using Launcher.Models;
using Launcher.Services;

namespace Launcher.ViewModels
{
    public class SettingsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One shared instance, so senders and subscribers use the same message strings.
        /// </summary>
        public static readonly EventMessages Events = new EventMessages();

        public class EventMessages
        {
            public string Save { get; } = "Save";
            public string Discard { get; } = "Discard";
            public string ClientDirectoryChanged { get; } = "ClientDirectoryChanged";
            public string VerifyPhoenixFiles { get; } = "VerifyPhoenixFiles";
        }

        public ICommand OnFolderPathChanged { get; set; }
        public ICommand OnEditIniButton { get; set; }
        public ICommand OnSaveButton { get; set; }
        public ICommand OnDiscardButton { get; set; }
        public ICommand VerifyPhoenixCommand { get; set; }

        public string InstallationDirectory { get; set; }
        public int ResolutionValue { get; set; }
        public bool FullscreenChecked { get; set; }
        public bool BorderlessChecked { get; set; }
        public bool SmoothCameraChecked { get; set; }
        public string InstallPathError { get; set; }
        public bool ManualResolutionChecked { get; set; }
        public string ManualResolutionValue { get; set; }
        public List<int> ResolutionsList { get; set; }
        public int ResolutionsListSelectedIndex { get; set; }
        public bool AllowMultipleInstances { get; set; }

        /// <summary>
        /// The last loaded or saved settings. Save changes it in place and discard replaces it with
        /// a fresh load, so edits live only in the properties until a save.
        /// </summary>
        private SettingsModel _model;

        public SettingsViewModel()
        {
            // Must run before InitializeUI at the end of the constructor, which reads every value
            // from _model.
            _model = DependencyService.Get<ISettings>().Load();

            VerifyPhoenixCommand = new Command(() => {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send<SettingsViewModel>(this, Events.VerifyPhoenixFiles);
                });
            });

            // Path.Combine throws on a null directory. The catch swallows that and any failure to
            // open the file, so the command then does nothing.
            OnEditIniButton = new Command(async () =>
            {
                try
                {
                    var path = Path.Combine(InstallationDirectory, "Mir2Config.ini");
                    DependencyService.Get<IOpenUri>().OpenUri(path);
                }
                catch (Exception){} 
            });

            OnSaveButton = new Command(o => 
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _model.InstallationDirectory = InstallationDirectory;
                    _model.Fullscreen = FullscreenChecked;
                    _model.Borderless = BorderlessChecked;
                    _model.SmoothCamera = SmoothCameraChecked;

                    // Manual text overrides the chosen width. For example, "1440" saves 1440,
                    // while "abc" saves 1024 and turns manual entry off.
                    if (ManualResolutionChecked)
                    {
                        if (int.TryParse(ManualResolutionValue, out var value))
                        {
                            ResolutionValue = value;
                        }
                        else
                        {
                            ResolutionValue = 1024;
                            ManualResolutionChecked = false;
                        }
                    }

                    _model.Resolution = ResolutionValue;
                    _model.AllowMultipleInstances = AllowMultipleInstances;

                    DependencyService.Get<ISettings>().Save(_model);

                    // Rebuilds the list and selection from the saved values. After the 1024
                    // fallback, the selected index becomes 5.
                    InitializeUI();

                    // Sent after Save, so listeners receive settings that are already persisted.
                    MessagingCenter.Send<SettingsViewModel, SettingsModel>(this, Events.Save, _model); 
                });
            });

            OnDiscardButton = new Command(o =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Reloading drops every unsaved edit held in the properties.
                    _model = DependencyService.Get<ISettings>().Load();
                    InitializeUI();
                    MessagingCenter.Send<SettingsViewModel>(this, Events.Discard); 
                });
            });

            OnFolderPathChanged = new Command(dir =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The command parameter must be a string; any other type makes the cast throw.
                    InstallationDirectory = (string)dir;
                    CheckFolderPath();
                    MessagingCenter.Send<SettingsViewModel, string>(this, Events.ClientDirectoryChanged,
                        InstallationDirectory);
                });
            });

            InitializeUI();
        }

        private void InitializeUI()
        {
            InstallationDirectory = _model.InstallationDirectory;
            FullscreenChecked = _model.Fullscreen;
            BorderlessChecked = _model.Borderless;
            SmoothCameraChecked = _model.SmoothCamera;
            ResolutionValue = _model.Resolution;
            AllowMultipleInstances = _model.AllowMultipleInstances;

            InitializeInstallationConfig();
            InitializeResolutionOptions();
        }

        private void InitializeInstallationConfig()
        {
            CheckFolderPath();
        }

        /// <summary>
        /// The list is rebuilt on every call, so it is replaced after each save or discard.
        /// </summary>
        private void InitializeResolutionOptions()
        {
            ResolutionsList = new List<int>
            {
                1920,
                1600,
                1366,
                1280,
                1152,
                1024,
            };

            // IndexOf gives -1 for a saved width not in the list, for example 1440. That switches
            // the screen to manual entry, which shows the saved width.
            ResolutionsListSelectedIndex = ResolutionsList.IndexOf(ResolutionValue);
            // When the width is found, ManualResolutionChecked keeps whatever value it already
            // had.
            if (ResolutionsListSelectedIndex <= -1)
            {
                ManualResolutionChecked = true;
                ManualResolutionValue = ResolutionValue.ToString();
            }
        }

        private void CheckFolderPath()
        {
            // Both paths get a trailing separator and are made absolute, so the equality check
            // below compares them in the same form, ignoring case.
            var appDir = Path.GetFullPath($"{AppDomain.CurrentDomain.BaseDirectory}{Path.DirectorySeparatorChar}");
            var installDir = Path.GetFullPath($"{InstallationDirectory}{Path.DirectorySeparatorChar}");
            // A missing, null or empty directory fails here first, so the root-folder check only
            // runs for a folder that exists.
            if (!Directory.Exists(InstallationDirectory))
            {
                InstallPathError = "Error: Path does not exist.";
            }
            else if (string.Equals(appDir, installDir, StringComparison.OrdinalIgnoreCase))
            {
                InstallPathError = "Error: Path cannot be the root folder of the Launcher.";
            }
            else
            {
                // An empty message means the path passed both checks.
                InstallPathError = "";
            }
        }
    }
}
