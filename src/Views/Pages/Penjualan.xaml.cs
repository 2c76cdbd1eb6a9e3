/*
 * Code-behind for a sales page where the user picks items, enters a quantity and moves on to
 * CartPage. A single PenjualanViewModel serves as the binding context. Each added item goes into
 * App.SalesDB, and the cart total is read back from there into viewModel.TotalOnCart after each
 * add and each time the page appears. InitDB builds a URL from the configured item address and the
 * active token's api_key. It fetches item master data from that URL, deserializes it and stores it
 * in App.ItemDB.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using EASYKASIR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.Forms.PlatformConfiguration;

using EASYKASIR.Models;
using EASYKASIR.Behaviors;

using Newtonsoft.Json;

using Xamarin.Essentials;
using System.Threading.Tasks;

namespace EASYKASIR.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Penjualan : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and also used as BindingContext, so the XAML bindings
        /// and these handlers share the same instance.
        /// </summary>
        PenjualanViewModel viewModel;
        public Penjualan()
        {
            InitializeComponent();
            BindingContext = viewModel = new PenjualanViewModel();
            
        }
        async void InitDB()
        {

            try
            {

                App.Log("Initializing DB for Penjualan");
                Token token = App.TokenDB.Active_Token;
                App.Log(string.Format("Token Null? {0}", token == null));
                // When there is no active token, reading api_key throws, and the catch below shows
                // that exception in an alert.
                var WS_url = App.ConfigDB.Config.GetItemURL + "?api_key=" + token.api_key;

                App.Log($"Retrieving Item Master Data from {WS_url}");
                API_Response response = await App.RestService.GetResponse<API_Response>(WS_url);
                App.Log(string.Format("Response status {0}",response.success));

                // response.data carries the item list as JSON text; the whole list is deserialized
                // and saved in one call.
                var Results = JsonConvert.DeserializeObject<List<ItemKasir>>(response.data);
                App.Log(string.Format("Saving {0} Items to database", Results.Count));
                App.ItemDB.SaveItem(Results);

                await Task.Delay(3000);
            }
            catch (Exception ex)
            {
                // The alert shows the message and the stack trace joined into one string.
                await DisplayAlert("ERROR", ex.Message + ex.StackTrace, "OK");
            }

        }

        async void GoToCartPage(System.Object sender, System.EventArgs e)
        {
            App.Log("Moving to Cart View.. Checked Out Items:");

            foreach (var item in App.SalesDB.SaleItems)
            {
                App.Log(String.Format("{0} - {1}x",item.ItemName,item.quantity_purchased));
            }

                await Navigation.PushAsync(new CartPage());
        }

        async void OnItemSelected(object sender, EventArgs e)
        {
            BindableObject sender_item = (BindableObject)sender;


            // The tapped element's BindingContext must be an ItemKasir; this cast sits outside any
            // try block.
            ItemKasir item = (ItemKasir)sender_item.BindingContext;
            App.Log(String.Format("Selected Item = {0}", item.name));
            var message = String.Format("Kode Barang: {0}\nHarga: {1}\nStok: {2}\n\nMasukkan Jumlah Order:",
                                                                      item.item_number,
                                                                      item.unit_price_in_currency,
                                                                      item.quantity);

            // maxLength 2 caps the typed quantity at 99, and the prompt starts with "1".
            string promptResult = await DisplayPromptAsync(item.name,message,"OK","Cancel",null,maxLength:2,Keyboard.Numeric,"1");

            // Cancel returns null and non-numeric text fails to parse; in both cases qty stays 0,
            // so the add below is skipped.
            int.TryParse(promptResult, out int qty);
            
            // Exceeding stock only asks for confirmation. For example, with stock 3 and qty 5,
            // pressing OK still adds 5.
            if(qty > item.quantity)
            {
                bool response = await DisplayAlert("Stok Kurang","Jumlah order melebihi stok yang ada. Lanjut?","OK","Batal");
                if (!response)
                {
                    return;                    
                }
            }

            if (qty > 0)
            {
                try
                {
                    App.SalesDB.add_item(item, qty, 0);
                    // The "#,##" format adds group separators, so 12500 becomes "12,500" in an
                    // en-US culture, and a total of 0 formats as an empty string.
                    viewModel.TotalOnCart = App.SalesDB.get_total(null).ToString("#,##");
                    viewModel.TriggerItemReload();
                }
                catch (Exception e2)
                {
                    App.Log(String.Format("EXCEPTION CAUGHT: {0}\n{1}\n{2}", e2.Message, e2.InnerException, e2.StackTrace) );
                    await DisplayAlert("ERROR", e2.Message, "OK");
                }

            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel.TotalOnCart = App.SalesDB.get_total(null).ToString("#,##");

            // IsBusy is only set while the item list is still empty.
            if(viewModel.Items.Count == 0)
            {
                viewModel.IsBusy = true;
            }

            App.Log("Start Appearing Penjualan Page");


            refreshView.IsRefreshing = true;
            viewModel.TriggerItemReload();

            App.Log("End Appearing Penjualan Page");
        }

        async void productSearchBar_TextChanged(System.Object sender, TextChangedEventArgs e)
        {
            App.Log("Seach Change Triggered");
            // This handler only stores the search text and turns on the refresh indicator; it does
            // not call TriggerItemReload.
            viewModel.SearchText = productSearchBar.Text;
            refreshView.IsRefreshing = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width,height);
            // Every size allocation repeats the OnAppearing work, so the total is refreshed and a
            // reload is requested again, for example after a rotation.
            OnAppearing();
        }

        void AddOnlyButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }
        async void txt_Qty_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            var txt_Qty = (Entry)sender;
            // The selection is applied after a 100 ms pause, not at once in the focus event. It
            // then covers the whole text from position 0, so typing replaces the old value.
            await Task.Delay(100);
            txt_Qty.CursorPosition = 0;
            txt_Qty.SelectionLength = txt_Qty.Text.Length;
        }

        void txt_Qty_Focused_1(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            
        }
    }


}
