using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class UpdateLauncherView : ContentView
	{
		public UpdateLauncherView ()
		{
			// Builds the XAML, which creates the UpdateLauncherViewModel that starts the check.
			InitializeComponent ();
		}
	}
}
