/*
 * Drives a modal that shows the launcher's self-update progress and offers postpone and restart
 * actions. It listens for the HasUpdate, UpdateStarted and UpdateFinished messages from any
 * UpdateLauncherViewModel and turns each into a bool flag that bindings see through
 * PropertyChanged. The two commands broadcast this instance under the Postpone and Restart names
 * in the static Events for whatever subscribes to them. This class only ever sets the flags to
 * true, so the modal's state moves forward and is never cleared here.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
    public class LauncherUpdateModalViewModel : INotifyPropertyChanged
    {
        private bool _launcherUpdateAvailable;
        private bool _launcherUpdateFinished;
        private bool _launcherIsUpdating;
        private ICommand _postponeCommand;
        private ICommand _restartCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The static instance lets senders and subscribers read the same fixed message names
        /// without holding a view model.
        /// </summary>
        public static EventMessages Events { get; } = new EventMessages();
        public bool LauncherUpdateAvailable
        {
            get { return _launcherUpdateAvailable; }
            set
            {
                // Returning early on an unchanged value keeps bindings from getting redundant
                // change notifications.
                if (_launcherUpdateAvailable == value)
                {
                    return;
                }

                _launcherUpdateAvailable = value;
                OnPropertyChanged();
            }
        }
        public bool LauncherUpdateFinished
        {
            get { return _launcherUpdateFinished; }
            set
            {
                if (_launcherUpdateFinished == value)
                {
                    return;
                }

                _launcherUpdateFinished = value;
                OnPropertyChanged();
            }
        }
        public bool LauncherIsUpdating
        {
            get { return _launcherIsUpdating; }
            set
            {
                if (_launcherIsUpdating == value)
                {
                    return;
                }

                _launcherIsUpdating = value;
                OnPropertyChanged();
            }
        }
        public ICommand PostponeCommand
        {
            get { return _postponeCommand; }
            set
            {
                // object.Equals copes with null on either side, so clearing or first setting a
                // command works without a null check.
                if (object.Equals(_postponeCommand, value))
                {
                    return;
                }

                _postponeCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand RestartCommand
        {
            get { return _restartCommand; }
            set
            {
                if (object.Equals(_restartCommand, value))
                {
                    return;
                }

                _restartCommand = value;
                OnPropertyChanged();
            }
        }
        public LauncherUpdateModalViewModel()
        {
            // Without a source filter, a message from any UpdateLauncherViewModel instance sets
            // the flag.
            MessagingCenter.Subscribe<UpdateLauncherViewModel>(this, UpdateLauncherViewModel.Events.UpdateStarted, OnStarted);
            MessagingCenter.Subscribe<UpdateLauncherViewModel>(this, UpdateLauncherViewModel.Events.UpdateFinished,
                (UpdateLauncherViewModel model) =>
                {
                    LauncherUpdateFinished = true;
                });

            MessagingCenter.Subscribe<UpdateLauncherViewModel>(this, UpdateLauncherViewModel.Events.HasUpdate,
                (UpdateLauncherViewModel model) =>
                {
                    LauncherUpdateAvailable = true;
                });

            // The command parameter is ignored. The sender type is LauncherUpdateModalViewModel,
            // so subscribers must register with that type and the "Postpone" name.
            PostponeCommand = new Command((o) =>
            {
                MessagingCenter.Send(this, Events.Postpone);
            });

            RestartCommand = new Command((o) =>
            {
                MessagingCenter.Send(this, Events.Restart);
            });
        }

        private void OnStarted(UpdateLauncherViewModel model)
        {
            LauncherIsUpdating = true;
        }

        /// <summary>
        /// CallerMemberName fills in the calling member, so the LauncherIsUpdating setter raises
        /// "LauncherIsUpdating" with no hard-coded string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public class EventMessages
        {
            public string Postpone { get; } = "Postpone";
            public string Restart { get; } = "Restart";
        }
    }
}
