/*
 * Content view whose layout and bindings come entirely from its XAML.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class AlertView : ContentView
	{
		public AlertView ()
		{
			InitializeComponent ();
		}
	}
}
