/*
 * Backs the product-selection screen of a sale. LoadItemsCommand fills Items from App.ItemDB: the
 * whole catalogue when SearchText is empty, otherwise the result of ItemDB.Filter. The add and
 * reduce commands change a product's quantity by one in App.SalesDB, then refresh the pay-button
 * label, the check-out button's visibility and the stock warning. SalesDB is the same store that
 * CartViewModel reads, so the cart built here is what the cart screen lists.
 */
using EASYKASIR.Models;
using EASYKASIR.Views;
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EASYKASIR.ViewModels
{
    internal class PenjualanViewModel : BaseViewModel
    {
        public ObservableCollection<ItemKasir> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command AddItemCommand { get; set; }
        public Command ReduceItemCommand { get; set; }
        public Command HighlightSelection { get; set; }
        public string SearchText { get; set; }
        public PenjualanViewModel()
        {
            Items = new ObservableCollection<ItemKasir>();
            Title = "Browse";
            SearchText = "";
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            AddItemCommand = new Command<object>(async (item) => await ExecuteAddItemCommand(item));
            ReduceItemCommand = new Command<object>(async (item) => await ExecuteRemoveItemCommand(item));
            HighlightSelection = new Command<object>(async (sender) => await ExecuteHighlightSelection(sender));

        }

        public async System.Threading.Tasks.Task ExecuteHighlightSelection(object sender)
        {
        }

        /// <summary>
        /// Holds the formatted button label, not the raw total, and stays empty until the first add
        /// or reduce.
        /// </summary>
        private string _totalOnCart = string.Empty;

        /// <summary>
        /// Casts the parameter to ItemKasir, so any other type throws InvalidCastException before
        /// SalesDB is touched.
        /// </summary>
        public async System.Threading.Tasks.Task ExecuteRemoveItemCommand(object param)
        {
            ItemKasir item = (ItemKasir)param;
            App.Log($"Removing Item: {item.name}");
            App.SalesDB.remove_item(item, 1);
            // The decimal total goes through plain ToString, with no currency formatting or group
            // separators, so 25000 becomes "25000".
            TotalOnCart = App.SalesDB.get_total().ToString();
            TriggerItemReload();
        }

        public async System.Threading.Tasks.Task ExecuteAddItemCommand(object param)
        {
            ItemKasir item = (ItemKasir)param;
            App.Log($"Adding Item: {item.name}");
            App.SalesDB.add_item(item, 1, 0);
            TotalOnCart = App.SalesDB.get_total().ToString();
            TriggerItemReload();
        }

        /// <summary>
        /// Runs after each add or reduce. The check-out button shows only while SalesDB holds at
        /// least one line. An empty validate_stock result clears the warning, and any other text is
        /// shown as one.
        /// </summary>
        public void TriggerItemReload()
        {
            CheckOutButtonVisible = App.SalesDB.SaleItems.Count > 0;
            string err_msg = App.SalesDB.validate_stock();
            if(err_msg == "")
            {
                RemoveMessage();
                return;
            }
            SetWarningMessage(err_msg);
        }

        public async System.Threading.Tasks.Task ExecuteLoadItemsCommand()
        {
            IsBusy = true;
            try
            {
                // Items is cleared before the source is read, so a failure leaves the list empty
                // or partial while IsBusy is still reset in finally.
                Items.Clear();
                // A null SearchText makes Equals throw here; the catch logs it and the list stays
                // empty. Only the exact empty string shows the full catalogue.
                App.Log($"SeachText {SearchText} blank = {SearchText.Equals("")}");
                if (SearchText.Equals(""))
                {
                    App.Log($"Getting all Item from database. Available = {App.ItemDB.Count}");
                    foreach (var item in App.ItemDB.Items)
                    {
                        Items.Add(item);
                    }
                }
                else
                {
                    App.Log($"Entering Filter Mode with keyword {SearchText}");
                    foreach (var item in App.ItemDB.Filter(SearchText))
                    {
                        Items.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                App.Log($"Exception catched = {ex.Message} - {ex.InnerException}\n{ex.StackTrace}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The setter takes the raw total and stores a label, so 25000 is stored as "Bayar (Total:
        /// Rp 25000)". Assigning the getter's value back would wrap the label a second time.
        /// </summary>
        public string TotalOnCart
        {
            get => _totalOnCart;
            set
            {
                string totalText = $"Bayar (Total: {Constants.currency_sign_prefix}{value})";
                SetProperty(ref _totalOnCart, totalText);
            }
        }

        /// <summary>
        /// Unlike TotalOnCart, this reads SalesDB on every access, stores nothing and yields the
        /// raw number.
        /// </summary>
        public decimal TotalInCart
        {
            get => App.SalesDB.get_total();
        }

        private bool _checkOutButtonVisible;
        /// <summary>
        /// Starts false, so the check-out button stays hidden until the first add or reduce runs
        /// TriggerItemReload.
        /// </summary>
        public bool CheckOutButtonVisible
        {
            get =>  _checkOutButtonVisible; 
            set => SetProperty(ref _checkOutButtonVisible, value);   
        }

        private void SetErrorMessage(string msg)
        {
            Message = msg;
            MessageColor = Constants.ErrorColor;
            IsMessageShow = true;
        }
        private void SetWarningMessage(string msg)
        {
            Message = msg;
            MessageColor = Constants.WarningColor;
            IsMessageShow = true;
        }

        private void RemoveMessage()
        {
            IsMessageShow = false;
        }

        private string _message;
        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        private bool _isMessageShow;
        public bool IsMessageShow
        {
            get => _isMessageShow;
            set => SetProperty(ref _isMessageShow, value);
        }

        private Color _messageColor;
        public Color MessageColor
        {
            get => _messageColor;
            set => SetProperty(ref _messageColor, value);
        }
    }
}
