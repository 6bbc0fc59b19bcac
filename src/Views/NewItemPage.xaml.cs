using System.ComponentModel;
using System.Windows.Input;
using Launcher.Models;
using Xamarin.Forms;

namespace Launcher.Views
{
	[DesignTimeVisible(false)]
	public partial class NewItemPage : ContentPage
	{
		public Item Item { get; set; } = new Item ();
		public ICommand SaveCommand { get; }

		public NewItemPage ()
		{
			// ItemsViewModel listens for "AddItem" with NewItemPage as the sender type.
			SaveCommand = new Command (() => MessagingCenter.Send (this, "AddItem", Item));
			InitializeComponent ();
			BindingContext = this;
		}
	}
}
