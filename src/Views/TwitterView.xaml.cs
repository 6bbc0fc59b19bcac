/*
 * Content view whose layout and bindings come from its XAML.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class TwitterView : ContentView
	{
		public TwitterView ()
		{
			InitializeComponent ();
		}
	}
}
