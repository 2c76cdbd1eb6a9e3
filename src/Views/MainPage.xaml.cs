/*
 * Handles a chosen menu entry by replacing the flyout's detail with a freshly built page, or by
 * ending the session and switching the app root to the login screen.
 */
using EASYKASIR.Models;
using EASYKASIR.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EASYKASIR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : FlyoutPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the page of the chosen menu entry; LogOut clears the session and returns to the
        /// login screen.
        /// </summary>
        public void NavigateFromMenu(MenuItemType id)
        {
            // Closes the flyout first so the chosen page shows.
            IsPresented = false;
            // Any other entry leaves the current detail page in place.
            switch (id)
            {
                case MenuItemType.Penjualan:
                    Detail = new NavigationPage(new Penjualan());
                    break;
                case MenuItemType.Keranjang:
                    Detail = new NavigationPage(new CartPage());
                    break;
                case MenuItemType.LogOut:
                    // The session is cleared before the login page replaces this whole flyout.
                    App.LoginControl.Logout();
                    Application.Current.MainPage = new LoginPage();
                    break;
            }
        }
    }
}
