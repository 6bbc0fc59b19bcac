/*
 * Runs the launcher's top-level modals by relaying MessagingCenter messages: it listens for other
 * view models' events and sends show or hide messages of its own, named by the static Events
 * instance. An available update or the show command opens the update modal, postpone hides it, and
 * restart passes control to the process service. The show-settings message opens the settings
 * modal, and save or discard closes it. Subscriptions are made in the constructor, so each
 * instance registers its own.
 */
using Launcher.Models;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Launcher.Services;

namespace Launcher.ViewModels
{
	[AddINotifyPropertyChangedInterface]
    public class GameViewModel : INotifyPropertyChanged
    {
        private readonly IManageProcesses _manageProcess;
        private readonly GameModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        public double Scale { get; set; } = 1.0;
	    public bool LauncherUpdateAvailable { get; set; } = false;
        public ICommand LauncherShowUpdateCommand { get; set; }
	    public string Version { get; set; }

		/// <summary>
		/// Static, so every instance and every listener share the same message names. Listeners
		/// must subscribe with GameViewModel as the sender type to receive them.
		/// </summary>
		public static EventMessages Events { get; } = new EventMessages ();
        public GameViewModel ()
        {
            _model = new GameModel ();
            Version = GameModel.Version;
            // Assigned in the constructor because the field is readonly; the Restart handler
            // registered below calls it.
            _manageProcess = DependencyService.Get<IManageProcesses> ();

            SetupSettingsModal ();
            SetupLauncherUpdateModal ();

            // Errors from the launcher update check are shown to the user with an "Error: "
            // prefix.
            MessagingCenter.Subscribe<UpdateLauncherViewModel, string> (this, UpdateLauncherViewModel.Events.Error,
                (model, msg) =>
                    DependencyService.Get<IErrorMessage> ()
                        .ShowError ("Error: " + msg)
            );

            LauncherShowUpdateCommand = new Command (
                () =>
                    MessagingCenter.Send (this, Events.ShowLauncherUpdateModal)
            );
        }

        private void SetupLauncherUpdateModal ()
        {
            MessagingCenter.Subscribe<UpdateLauncherViewModel> (this, UpdateLauncherViewModel.Events.HasUpdate,
                (model) =>
                {
                    // Set before the show message is sent, so handlers reacting to it already see
                    // the flag as true.
                    LauncherUpdateAvailable = true;
                    MessagingCenter.Send (this, Events.ShowLauncherUpdateModal);
                }
            );

            MessagingCenter.Subscribe<LauncherUpdateModalViewModel> (this, LauncherUpdateModalViewModel.Events.Postpone,
                (model) =>
                    MessagingCenter.Send (this, Events.HideLauncherUpdateModal)
            );

            MessagingCenter.Subscribe<LauncherUpdateModalViewModel> (this, LauncherUpdateModalViewModel.Events.Restart,
                (model) =>
                    _manageProcess.UpdateRestart ()
            );
        }

        private void SetupSettingsModal ()
        {
            MessagingCenter.Subscribe<NavigationViewModel> (this, NavigationViewModel.Events.ShowSettings,
                (sender) =>
                    MessagingCenter.Send (this, Events.ShowSettingsModal)
            );
            // The saved SettingsModel is ignored here; save and discard both only close the modal.
            MessagingCenter.Subscribe<SettingsViewModel, SettingsModel> (this,
                SettingsViewModel.Events.Save,
                (model, settingsModel) =>
                    MessagingCenter.Send (this, Events.HideSettingsModal));
            MessagingCenter.Subscribe<SettingsViewModel> (this,
                SettingsViewModel.Events.Discard,
                (model) =>
                    MessagingCenter.Send (this, Events.HideSettingsModal));
        }

        public class EventMessages
		{
			public string ShowLauncherUpdateModal { get; } = "ShowLauncherUpdateModal";
			public string HideLauncherUpdateModal { get; } = "HideLauncherUpdateModal";

			public string ShowSettingsModal { get; } = "ShowSettingsModal";
			public string HideSettingsModal { get; } = "HideSettingsModal";
		}
	}
}
