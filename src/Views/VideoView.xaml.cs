/*
 * Code-behind for a video content view that only loads its XAML.
 */
using Launcher.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class VideoView : ContentView
	{
		public VideoView ()
		{
			InitializeComponent ();
		}
	}
}
