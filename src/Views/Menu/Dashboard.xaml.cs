/*
 * Code-behind for the dashboard page: after building the XAML it applies the shared background
 * color and passes lbl_NoInternet and the page to App.CheckInternet.
 */
using System;
using EASYKASIR.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EASYKASIR.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : ContentPage
    {
        public Dashboard()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            BackgroundColor = Models.Constants.BackgroundColor;
            App.CheckInternet(lbl_NoInternet,this);
        }

        /// <summary>
        /// Each tap pushes a new Penjualan page onto the navigation stack without awaiting
        /// PushAsync.
        /// </summary>
        private void Navigate_Penjualan(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Penjualan());
        }
    }
}
