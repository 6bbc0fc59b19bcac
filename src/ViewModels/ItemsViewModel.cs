/*
 * Keeps the item list for a browsing page in step with DataStore. The load command empties and
 * refills the collection from the store. Items sent under the "AddItem" message from NewItemPage
 * are added to the list first and then handed to DataStore.AddItemAsync.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using Launcher.Models;
using Launcher.Views;

namespace Launcher.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        private ObservableCollection<Item> items;
        public ObservableCollection<Item> Items
        {
            get { return items; }
            set
            {
                if (object.Equals(Items, value)) return;
                items = value;
                OnPropertyChanged();
            }
        }

        private Command loadItemsCommand;
        public Command LoadItemsCommand
        {
            get { return loadItemsCommand; }
            set
            {
                if (object.Equals(loadItemsCommand, value)) return;
                loadItemsCommand = value;
                OnPropertyChanged();
            }
        }

        public ItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            // Items is updated before the store call is awaited, so the new item shows in the list
            // without waiting for the save to finish.
            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                Items.Add(item);
                await DataStore.AddItemAsync(item);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            // If a load is still running, a second invocation returns at once, so two loads never
            // run over each other.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The list is cleared before the fetch, so it stays empty until the store answers.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                // The error is logged through the platform's IErrorLogger and not rethrown, so a
                // failed load can leave the list partly filled.
                DependencyService.Get<Services.IErrorLogger>().ErrorException("Error when loading items", ex);
            }
            finally
            {
                // Resetting IsBusy in finally lets later loads run even after a failure.
                IsBusy = false;
            }
        }
    }
}
