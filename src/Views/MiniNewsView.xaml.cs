/*
 * Content view whose whole content is defined in XAML.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class MiniNewsView : ContentView
	{
		public MiniNewsView ()
		{
			InitializeComponent ();
		}
	}
}
