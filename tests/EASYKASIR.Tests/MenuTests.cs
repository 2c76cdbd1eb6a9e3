/*
 * Exercises the side menu and the template view models. The first test fills the cart, then uses
 * the menu by entry number to open the sales screen and the cart and to log out. It checks that
 * logging out clears the token and the cart, and that a relaunch stays on the login screen. The
 * second test builds ItemsViewModel, NewItemPage, ItemDetailViewModel and AboutViewModel on the
 * phone's main thread and drives them directly.
 */
using System;
using System.IO;
using System.Linq;
using EASYKASIR.Models;
using EASYKASIR.ViewModels;
using EASYKASIR.Views;
using EASYKASIR.Views.Pages;
using Xamarin.Forms;
using Xunit;

namespace EASYKASIR.Tests
{
    [Collection("phone")]
    public class MenuTests
    {
        readonly PhoneFixture phone;

        public MenuTests(PhoneFixture phone) => this.phone = phone;

        [Fact]
        public void Menu_opens_the_sales_screen_the_cart_and_logs_out_for_good()
        {
            phone.LogIn();
            // The added item gives the logout a non-empty cart to clear.
            phone.Do("tap Penjualan", "tap 1 + Tambah");

            phone.Do("menu");
            Assert.Contains("3. Log Out", phone.Phone.Render());
            // "select N" picks the Nth entry in the order the rendered menu numbers them.
            phone.Do("select 1");
            Assert.IsType<Penjualan>(phone.Current);
            phone.Do("menu", "select 2");
            Assert.IsType<CartPage>(phone.Current);
            phone.Do("menu", "select 3");
            Assert.IsType<LoginPage>(phone.Current);
            Assert.Null(phone.Run(() => App.TokenDB.GetToken()));
            Assert.Empty(phone.Run(() => App.SalesDB.SaleItems));

            phone.Phone.Launch();
            // The two-second wait gives a saved token time to trigger automatic login. Still being
            // on LoginPage proves the token is gone.
            phone.Do("wait 2");
            Assert.IsType<LoginPage>(phone.Current);
        }

        [Fact]
        public void Template_view_models_list_add_title_and_open_the_web()
        {
            phone.Phone.Launch();
            // The view model is created and its command executed through Run, so both happen on
            // the main thread.
            var items = phone.Run(() => new ItemsViewModel());
            phone.Run(() => items.LoadItemsCommand.Execute(null));
            Assert.Equal(6, items.Items.Count);

            phone.Run(() => Application.Current.MainPage.Navigation.PushModalAsync(new NewItemPage()));
            // Saving adds the item to the list this view model loaded, and the modal closes back
            // to LoginPage.
            phone.Do("type txt_Text Seventh item", "tap Save");
            Assert.Equal("Seventh item", items.Items.Last().Text);
            Assert.IsType<LoginPage>(phone.Current);

            Assert.Equal("Seventh item", new ItemDetailViewModel(items.Items.Last()).Title);

            // Browser.OpenAsync only prints the address, so console output is captured to see it.
            // The original writer is restored before the assertion.
            var console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            phone.Run(() => new AboutViewModel().OpenWebCommand.Execute(null));
            Console.SetOut(console);
            Assert.Contains("https://xamarin.com", printed.ToString());
        }
    }
}
