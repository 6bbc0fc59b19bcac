/*
 * Checks that an item saved from NewItemPage appears in a separately created ItemsViewModel, and
 * that it comes back when the list is cleared and reloaded.
 */
using System.Linq;
using Launcher.ViewModels;
using Launcher.Views;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class ItemsTests
    {
        [Fact]
        public void ItemsListWhatNewItemPageSaved()
        {
            StartApp();
            var items = new ItemsViewModel();
            var page = new NewItemPage();
            page.Item.Text = "First item";
            page.SaveCommand.Execute(null);
            Assert.Equal("First item", items.Items.Single().Text);

            items.Items.Clear();
            items.LoadItemsCommand.Execute(null);
            // The load finishes asynchronously, so the test polls until IsBusy clears and the list
            // fills again.
            WaitFor(() => !items.IsBusy && items.Items.Count > 0, "the load");
            Assert.Contains(items.Items, i => i.Text == "First item");
        }
    }
}
