/*
 * Content view built entirely from its XAML layout and bindings.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class MiniAccountView : ContentView
	{
		public MiniAccountView ()
		{
			InitializeComponent ();
		}
	}
}
