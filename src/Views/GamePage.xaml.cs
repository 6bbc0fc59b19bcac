/*
 * Code-behind for a page whose two modal overlays are toggled by GameViewModel messages rather
 * than bindings; each of four subscriptions sets one overlay's IsVisible.
 */
using System;
using System.ComponentModel;
using Launcher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher.Views
{
    [DesignTimeVisible(false)]
    public partial class GamePage : ContentPage
    {
        public GamePage()
        {
            // Must precede the subscriptions, because the handlers use LauncherUpdateModal and
            // SettingsModal, which this call creates from the XAML.
            InitializeComponent();

            // Only messages whose sender is a GameViewModel reach these handlers, and the sender
            // itself is ignored.
            MessagingCenter.Subscribe<GameViewModel>(this, GameViewModel.Events.ShowLauncherUpdateModal,
                (model => { LauncherUpdateModal.IsVisible = true; }));
            MessagingCenter.Subscribe<GameViewModel>(this, GameViewModel.Events.HideLauncherUpdateModal,
                (model => { LauncherUpdateModal.IsVisible = false; }));
            
            MessagingCenter.Subscribe<GameViewModel>(this, GameViewModel.Events.ShowSettingsModal,
                (model => { SettingsModal.IsVisible = true; }));
            MessagingCenter.Subscribe<GameViewModel>(this, GameViewModel.Events.HideSettingsModal,
                (model => { SettingsModal.IsVisible = false; }));
            
        }
    }
}
