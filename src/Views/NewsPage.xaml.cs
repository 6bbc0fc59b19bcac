/*
 * Page whose layout and content come entirely from its XAML.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class NewsPage : ContentPage
	{
		public NewsPage ()
		{
			InitializeComponent ();
		}
	}
}
