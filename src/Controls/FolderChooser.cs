/*
 * Holds three bindable properties: the button caption, the current folder path and a command, all
 * null until set. The class only stores these values, and the platform renderer does the work. A
 * view model can therefore bind its folder path and its handler to the chooser from XAML.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Launcher.Controls
{
    /// <summary>
    /// A button that opens a folder dialog; the desktop platform's renderer shows the dialog and
    /// runs OnFolderPathChangedCommand with the chosen path.
    /// </summary>
    public class FolderChooser : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(FolderChooser));

        public static readonly BindableProperty FolderPathProperty =
            BindableProperty.Create(nameof(FolderPath), typeof(string), typeof(FolderChooser));

        /// <summary>
        /// Stays null unless bound; the getter then returns null through the ICommand cast without
        /// throwing.
        /// </summary>
        public static readonly BindableProperty OnFolderPathChangedCommandProperty =
            BindableProperty.Create(nameof(OnFolderPathChangedCommand), typeof(ICommand), typeof(FolderChooser));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string FolderPath
        {
            get => (string)GetValue(FolderPathProperty);
            set => SetValue(FolderPathProperty, value);
        }

        public ICommand OnFolderPathChangedCommand
        {
            get => (ICommand)GetValue(OnFolderPathChangedCommandProperty);
            set => SetValue(OnFolderPathChangedCommandProperty, value);
        }
    }
}
