/*
 * Fills the side menu with three fixed entries. When one is picked, the code clears the list's
 * selection and asks the app's root MainPage to navigate to that entry's MenuItemType.
 */
using System.Collections.Generic;
using EASYKASIR.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EASYKASIR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        public MenuPage()
        {
            InitializeComponent();

            ListViewMenu.ItemsSource = new List<HomeMenuItem>
            {
                new HomeMenuItem { Id = MenuItemType.Penjualan, Title = "Penjualan" },
                new HomeMenuItem { Id = MenuItemType.Keranjang, Title = "Keranjang" },
                new HomeMenuItem { Id = MenuItemType.LogOut, Title = "Log Out" }
            };
        }

        void ListViewMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem on the next line raises this handler again with null, and this
            // return ends that second call. The clearing also lets the same entry be picked twice
            // in a row.
            if (e.SelectedItem == null) return;
            ListViewMenu.SelectedItem = null;
            RootPage.NavigateFromMenu(((HomeMenuItem)e.SelectedItem).Id);
        }
    }
}
