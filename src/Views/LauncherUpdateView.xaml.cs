/*
 * Code-behind for a Xamarin.Forms ContentView whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LauncherUpdateView : ContentView
    {
        public LauncherUpdateView()
        {
            // Builds the XAML-defined child elements; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
