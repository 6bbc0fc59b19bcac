/*
 * Content view defined entirely by its XAML, including any bindings.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class NavigationView : ContentView
	{
		public NavigationView ()
		{
			InitializeComponent ();
		}
	}
}
