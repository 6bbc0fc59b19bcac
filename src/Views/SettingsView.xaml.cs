/*
 * Xamarin.Forms content view whose code only loads its XAML-declared layout.
 */
namespace Launcher.Views {
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [DesignTimeVisible(false)]
    public partial class SettingsView : ContentView {
        
        public SettingsView() {
            // Builds the controls declared in XAML; without this call the view stays empty.
            this.InitializeComponent();
        }
    }
}
