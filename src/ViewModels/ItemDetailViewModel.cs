/*
 * Holds one item for a detail page, titling the page with the item's text.
 */
using Launcher.Models;

namespace Launcher.ViewModels
{
	public class ItemDetailViewModel : BaseViewModel
	{
		private Item item;
	    public Item Item
	    {
	        get => item;
	        set
	        {
	            // Skips notification when the same item is assigned again.
	            if (Equals (item, value))
	                return;
	            item = value;
	            OnPropertyChanged ("Item");
	        }
	    }
		public ItemDetailViewModel (Item item = null)
		{
			Title = item?.Text;
			Item = item;
		}
	}
}
