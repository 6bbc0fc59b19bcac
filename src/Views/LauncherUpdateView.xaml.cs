using Serilog;
using Serilog.Filters;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Launcher.ViewModels;
using Launcher.Models;
using Launcher.Helpers;
using Launcher.Views;
using Newtonsoft.Json;
using System.Net.NetworkInformation;


namespace Launcher.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LauncherUpdateView : ContentView
    {
        public LauncherUpdateView()
        {
            // Builds the XAML layout, which also creates a new LauncherUpdateModalViewModel as its
            // binding context.
            InitializeComponent();
        }
    }
}
