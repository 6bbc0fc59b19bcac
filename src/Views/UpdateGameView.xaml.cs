using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class UpdateGameView : ContentView
	{
		public UpdateGameView ()
		{
			// Builds the XAML, which creates the UpdateGameViewModel that runs the first check.
			InitializeComponent ();
		}
	}
}
