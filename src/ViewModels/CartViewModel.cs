/*
 * Backs the cart screen by exposing the sale held in App.SalesDB. LoadItemsCommand copies
 * SalesDB.SaleItems into the bindable Items collection. The add and reduce commands change a
 * line's quantity by one in SalesDB, recompute TotalOnCart and rerun the stock check. The stock
 * check turns the text from SalesDB.validate_stock into a warning banner through Message,
 * MessageColor and IsMessageShow, and toggleForm flips the busy flags and the pay button together.
 */
using EASYKASIR.Models;
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;

namespace EASYKASIR.ViewModels
{
    internal class CartViewModel : BaseViewModel
    {
        public ObservableCollection<SaleItem> Items { get; set; }
        public Command LoadItemsCommand { get; set; }
        public Command AddItemCommand { get; set; }
        public Command ReduceItemCommand { get; set; }
        private decimal _totalOnCart;
        private Payment _payment = new Payment();

        public CartViewModel()
        {
            Title = "Cart";
            Items = new ObservableCollection<SaleItem>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            AddItemCommand = new Command<object>(async (item) => await ExecuteAddItemCommand(item));
            ReduceItemCommand = new Command<object>(async (item) => await ExecuteRemoveItemCommand(item));
            // Runs once at construction, so a stock warning appears as soon as the cart opens,
            // before any button is pressed.
            triggerStockCheck();
        }

        /// <summary>
        /// The parameter is cast straight to SaleItem, so any other type throws
        /// InvalidCastException. Items is not rebuilt here; it changes only when LoadItemsCommand
        /// runs.
        /// </summary>
        public async System.Threading.Tasks.Task ExecuteRemoveItemCommand(object param)
        {
            SaleItem saleItem = (SaleItem)param;
            App.Log($"Removing Item: {saleItem.ItemName}");
            App.SalesDB.remove_item(saleItem, 1);
            // The total is read back from SalesDB after the change rather than adjusted locally,
            // so it matches the stored sale.
            TotalOnCart = App.SalesDB.get_total();
            triggerStockCheck();
        }

        public async System.Threading.Tasks.Task ExecuteAddItemCommand(object param)
        {
            SaleItem saleItem = (SaleItem)param;
            App.Log($"Adding Item: {saleItem.ItemName}");
            App.SalesDB.add_item(saleItem, 1, 0);
            TotalOnCart = App.SalesDB.get_total();
            triggerStockCheck();
        }

        private void triggerStockCheck()
        {
            // An empty string from validate_stock means no stock problem was reported. Any other
            // text is shown as a warning, and the banner stays until a later check returns empty.
            string err_msg = App.SalesDB.validate_stock();
            if (err_msg == "")
            {
                RemoveMessage();
                return;
            }
            SetWarningMessage(err_msg);
        }

        public async System.Threading.Tasks.Task ExecuteLoadItemsCommand()
        {
            // Marks the view busy and disables the pay button while the list is rebuilt. The
            // finally block re-enables them even when copying throws; in that case the error is
            // only logged and Items may be partly filled.
            toggleForm(false);
            try
            {
                Items.Clear();
                var items = App.SalesDB.SaleItems;
                App.Log($"Item Count = {items.Count}");
                foreach (var item in items)
                {
                    App.Log($"{item.ItemName} {item.quantity_purchased}x");
                    Items.Add(item);
                }
                
            }
            catch (Exception ex)
            {
                App.Log(String.Format("EXCEPTION CAUGHT: {0}\n{1}\n{2}", ex.Message, ex.InnerException, ex.StackTrace));
            }
            finally
            {
                toggleForm(true);
            }
        }

        /// <summary>
        /// true means the form is usable: not busy, not loading and the pay button on; false gives
        /// the reverse of all three.
        /// </summary>
        public void toggleForm(bool status)
        {
            IsBusy = !status;
            IsLoading = !status;
            IsPayBtnEnable = status;
        }

        public decimal TotalOnCart
        {
            get => _totalOnCart;
            set => SetProperty(ref _totalOnCart, value);
        }

        public decimal PaymentValue
        {
            get => _payment.payment_amount;
            // Each set swaps in a fresh Payment that holds only the new amount, so SetProperty
            // always receives a different object.
            set
            {
                Payment p = new Payment();
                p.payment_amount = value;
                SetProperty(ref _payment, p);
            }
        }

        public Boolean IsLoading { get; set; }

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

        private Boolean _isPayBtnEnable;
        public Boolean IsPayBtnEnable
        {
            get => _isPayBtnEnable;
            set => SetProperty(ref _isPayBtnEnable, value);
        }
    }
}
