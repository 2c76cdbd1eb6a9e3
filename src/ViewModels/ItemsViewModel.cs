/*
 * Backs a browse list of Item objects taken from the inherited DataStore. LoadItemsCommand clears
 * Items and refills it from GetItemsAsync, logs any exception and resets IsBusy afterwards.
 */
using EASYKASIR.Models;
using EASYKASIR.Views;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace EASYKASIR.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ObservableCollection<Item> Items { get; set; }
        public Command LoadItemsCommand { get; set; }

        public ItemsViewModel()
        {
            Title = "Browse";
            Items = new ObservableCollection<Item>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            // An item published by NewItemPage under "AddItem" is added to the visible list first
            // and saved to DataStore after that, so the list updates before the store call
            // finishes.
            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", async (obj, item) =>
            {
                var newItem = item as Item;
                Items.Add(newItem);
                await DataStore.AddItemAsync(newItem);
            });
        }

        async Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;

            try
            {
                // Clearing first means a failure part-way leaves the list partial or empty, with
                // only a log entry.
                Items.Clear();
                var items = await DataStore.GetItemsAsync(true);
                foreach (var item in items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                App.Log(String.Format("EXCEPTION CAUGHT: {0}\n{1}\n{2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
