/*
 * Exposes a command that broadcasts the ShowSettings message through MessagingCenter, with this
 * view model as sender; the message names sit in one static EventMessages instance.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Launcher.ViewModels
{
    public class NavigationViewModel
    {
        /// <summary>
        /// Subscribers must listen with NavigationViewModel as the sender type.
        /// </summary>
        public static EventMessages Events { get; } = new EventMessages();

        public ICommand ShowSettingsCommand { get; }

        public NavigationViewModel()
        {
            ShowSettingsCommand = new Command(() => MessagingCenter.Send(this, Events.ShowSettings));
        }

        public class EventMessages
        {
            public string ShowSettings { get; } = "ShowSettings";
        }
    }
}
