/*
 * Binds the cart screen to a CartViewModel and rereads the cart and its total from App.SalesDB
 * whenever the page appears or a quantity is edited. On payment it posts the cart as a cash sale,
 * and after a sale the server accepted it replaces the view model so the page starts again on the
 * emptied cart.
 */
using System;
using EASYKASIR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EASYKASIR.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartPage : ContentPage
    {
        CartViewModel viewModel;

        public CartPage()
        {
            InitializeComponent();
            BindingContext = viewModel = new CartViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await viewModel.ExecuteLoadItemsCommand();
            viewModel.TotalOnCart = App.SalesDB.get_total();
        }

        void txt_Qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            viewModel.TotalOnCart = App.SalesDB.get_total();
        }

        /// <summary>
        /// Posts the cart as a cash sale; only when the server gave a sale number does the screen
        /// start afresh on the emptied cart.
        /// </summary>
        async void Bayar_Clicked(object sender, EventArgs e)
        {
            viewModel.toggleForm(false);
            App.SalesDB.add_payment(viewModel.PaymentValue, "Tunai");
            int sale_id = await App.SalesDB.complete_sale();
            if (sale_id > 0)
            {
                await DisplayAlert("Bayar", String.Format("Penjualan tersimpan. No. Penjualan: {0}", sale_id), "OK");
                // A fresh view model replaces the old one, and OnAppearing is called by hand
                // because the page never leaves the screen, so nothing else would raise it. That
                // call reloads the items and the total for the new view model.
                BindingContext = viewModel = new CartViewModel();
                OnAppearing();
            }
            else
            {
                await DisplayAlert("Error", "Penjualan tidak tersimpan", "OK");
            }
            viewModel.toggleForm(true);
        }
    }
}
