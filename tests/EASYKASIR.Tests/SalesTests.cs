/*
 * Exercises the sales screen, the cart and payment against the server's stock. xUnit builds a new
 * instance for each test, so the constructor logs in and empties the cart every time while the
 * phone stays shared. The helpers read a local item, the cart quantity for one item, and the
 * server's stock through its item API, so a test can compare local and server state after a sale.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using EASYKASIR.Models;
using EASYKASIR.Views.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;

namespace EASYKASIR.Tests
{
    [Collection("phone")]
    public class SalesTests
    {
        readonly PhoneFixture phone;

        public SalesTests(PhoneFixture phone)
        {
            this.phone = phone;
            phone.LogIn();
            // Clears any cart lines left by an earlier test.
            phone.Run(() => App.SalesDB.reset_sale());
        }

        ItemKasir Item(int id) => phone.Run(() => App.ItemDB.GetItem(id));

        /// <summary>
        /// Sums the quantities over every line for the id, so an item that isn't in the cart gives
        /// 0.
        /// </summary>
        decimal InCart(int id) => phone.Run(() => App.SalesDB.SaleItems.Where(i => i.item_id == id).Sum(i => i.quantity_purchased));

        decimal ServerStock(int id)
        {
            var key = phone.Run(() => App.TokenDB.GetToken().api_key);
            // Uses the logged-in key. The response wraps the item array as a JSON string in its
            // data field, which is why it is deserialized twice.
            var json = new HttpClient().GetStringAsync(phone.ServerUrl + "api/item?api_key=" + key).Result;
            var items = JsonConvert.DeserializeObject<ItemKasir[]>(JsonConvert.DeserializeObject<API_Response>(json).data);
            return items.Single(i => i.item_id == id).quantity;
        }

        [Fact]
        public void Sales_screen_lists_searches_and_changes_the_cart()
        {
            phone.Do("tap Penjualan");
            Assert.IsType<Penjualan>(phone.Current);
            var screen = phone.Phone.Render();
            Assert.All(phone.Run(() => App.ItemDB.GetAll()), item => Assert.Contains(item.name, screen));
            // No total button is shown while the cart is empty.
            Assert.DoesNotContain("Bayar (Total", screen);

            // The search matches both name text and item code: "goreng" leaves only Nasi Goreng,
            // and "MNM-002" leaves only Teh Manis. Typing no text clears the search.
            phone.Do("type productSearchBar goreng");
            Assert.Contains("1. Nasi Goreng", phone.Phone.Render());
            Assert.DoesNotContain("Kopi Susu", phone.Phone.Render());
            phone.Do("type productSearchBar MNM-002");
            Assert.Contains("1. Teh Manis", phone.Phone.Render());
            Assert.DoesNotContain("2.", phone.Phone.Render());
            phone.Do("type productSearchBar");

            // Tambah adds 1, two presses of + make 3, and one press of − makes 2. At 15000 each,
            // the button shows Rp 30000.
            phone.Do("tap 1 + Tambah", "tap 1 +", "tap 1 +", "tap 1 -");
            Assert.Equal(2, InCart(1));
            Assert.Contains("<Bayar (Total: Rp 30000)>", phone.Phone.Render());

            var roti = Item(4);
            phone.Do("tap 4 + Tambah");
            // Tambah plus "quantity" presses of + comes to quantity + 1, one over the stock, which
            // brings up the warning.
            for (int i = 0; i < roti.quantity; i++) phone.Do("tap 4 +");
            Assert.Contains($"Order Item Roti Bakar sebanyak {roti.quantity + 1} melebihi stock ({roti.quantity})", phone.Phone.Render());

            phone.Do("tap btn_checkout");
            Assert.IsType<CartPage>(phone.Current);
        }

        [Fact]
        public void Tapping_an_item_asks_the_quantity_and_warns_above_the_stock()
        {
            phone.Do("tap Penjualan");
            var mark = phone.Mark;
            // "select 2" taps the second item, and "3" answers the quantity prompt. Three at 5000
            // gives Rp 15,000.
            phone.Do("select 2", "3");
            Assert.Contains("[prompt] Teh Manis", phone.Since(mark));
            Assert.Equal(3, InCart(2));
            Assert.Contains("<Bayar (Total: Rp 15,000)>", phone.Phone.Render());

            var stock = Item(3).quantity;
            mark = phone.Mark;
            // Asking for one more than the stock raises "Stok Kurang". Batal adds nothing, while
            // OK accepts the over-stock quantity, which then shows in the warning.
            phone.Do("select 3", (stock + 1).ToString("0"), "Batal");
            Assert.Contains("[alert] Stok Kurang", phone.Since(mark));
            Assert.Equal(0, InCart(3));
            phone.Do("select 3", (stock + 1).ToString("0"), "OK");
            Assert.Equal(stock + 1, InCart(3));
            Assert.Contains("Order Item Nasi Goreng", phone.Phone.Render());
        }

        [Fact]
        public void Cart_changes_lines_and_pays_with_the_servers_sale_number()
        {
            phone.Do("tap Penjualan", "tap 1 + Tambah", "tap 2 + Tambah", "tap btn_checkout");
            Assert.Contains("Rp 20,000", phone.Phone.Render());
            phone.Do("tap 1 +", "tap 2 -");
            Assert.Equal(2, InCart(1));
            Assert.Equal(0, InCart(2));
            Assert.Contains("Rp 30,000", phone.Phone.Render());
            // The server's stock is read before paying, so the deduction can be checked
            // afterwards.
            var stock = ServerStock(1);
            var shelf = Item(1).quantity;
            // Typing the full local stock is allowed. One more press of + goes over it and brings
            // up the warning, and typing 2 sets the line back for the payment.
            phone.Do($"type 1 txt_Qty {shelf:0}");
            Assert.Contains($"Rp {shelf * 15000:#,##}", phone.Phone.Render());
            phone.Do("tap 1 +");
            Assert.Contains("melebihi stock", phone.Phone.Render());
            phone.Do("type 1 txt_Qty 2");
            var mark = phone.Mark;

            phone.Do("type txt_Payment 50000", "tap Bayar");
            phone.WaitFor(() => phone.Since(mark).Contains("[alert]"));

            // The sale number in the alert is the one the server assigned.
            var number = int.Parse(Regex.Match(phone.Since(mark), @"No\. Penjualan: (\d+)").Groups[1].Value);
            phone.WaitFor(() => !phone.Phone.Render().Contains("melebihi stock"));
            Assert.Contains("[txt_Payment: 0]", phone.Phone.Render());
            Assert.Equal(stock - 2, ServerStock(1));
            Assert.Empty(phone.Run(() => App.SalesDB.SaleItems));
            // The local copy is stored under the server's number: one line of 2 and a payment of
            // 50000.
            using (var db = new SQLiteConnection(phone.DatabasePath))
            {
                Assert.Equal(number, db.Find<Sale>(number).sale_id);
                Assert.Equal(2, db.Table<SaleItem>().Where(i => i.sale_id == number).Single().quantity_purchased);
                Assert.Equal(50000, db.Table<Payment>().Where(p => p.sale_id == number).Single().payment_amount);
            }
        }

        [Fact]
        public void A_sale_the_server_refuses_is_not_saved_and_keeps_the_cart()
        {
            phone.Do("tap Penjualan", "tap 1 + Tambah", "tap btn_checkout");
            // The key is swapped only after the cart is built, so only the payment request is
            // refused.
            phone.Run(() => App.TokenDB.SaveToken(new Token { id = 1, api_key = "refused", error_description = "" }));
            var mark = phone.Mark;

            phone.Do("tap Bayar");
            phone.WaitFor(() => phone.Since(mark).Contains("[alert]"));

            Assert.Contains("[alert] Error: Penjualan tidak tersimpan", phone.Since(mark));
            Assert.Equal(1, InCart(1));
        }

        [Fact]
        public void A_sale_the_server_took_ends_the_cart_even_when_the_local_save_fails()
        {
            phone.Do("tap Penjualan", "tap 2 + Tambah", "tap btn_checkout");
            // Reads the server's last sale id to predict the next number. Saving a Sale under that
            // id beforehand makes the app's local save collide, yet the cart must still be
            // emptied.
            var next = (int)JObject.Parse(File.ReadAllText(Path.Combine(phone.Folder, "kasir.work.json")))["last_sale_id"] + 1;
            phone.Run(() => App.SalesDB.SaveSale(new Sale { sale_id = next }));
            var mark = phone.Mark;

            phone.Do("tap Bayar");
            phone.WaitFor(() => phone.Since(mark).Contains("[alert]"));

            Assert.Contains($"No. Penjualan: {next}", phone.Since(mark));
            Assert.Equal(0, InCart(2));
        }

        [Fact]
        public void Cart_rules_total_removal_and_stock_check()
        {
            phone.Run(() =>
            {
                var sales = App.SalesDB;
                // Three at 15000 less 10% is 40500, plus two at 5000 is 10000, for a total of
                // 50500.
                sales.add_item(App.ItemDB.GetItem(1), 3, 0.1m);
                sales.add_item(App.ItemDB.GetItem(2), 2, 0);
                Assert.Equal(15000 * 3 * 0.9m + 10000, sales.get_total());

                // After this call the line for item 2 is gone. Removing item 5, which isn't in the
                // cart, leaves the lines unchanged.
                sales.remove_item(App.ItemDB.GetItem(2), 1.5m);
                Assert.Single(sales.SaleItems);
                sales.remove_item(App.ItemDB.GetItem(5), 1);
                Assert.Single(sales.SaleItems);

                Assert.Equal("", sales.validate_stock());
                var nasi = App.ItemDB.GetItem(3);
                var roti = App.ItemDB.GetItem(4);
                sales.add_item(nasi, nasi.quantity + 1, 0);
                sales.add_item(roti, roti.quantity + 2, 0);
                // One message per over-stock line, in cart order, joined by CRLF. An empty string
                // means every line is within stock.
                Assert.Equal($"Order Item Nasi Goreng sebanyak {nasi.quantity + 1} melebihi stock ({nasi.quantity})\r\n"
                    + $"Order Item Roti Bakar sebanyak {roti.quantity + 2} melebihi stock ({roti.quantity})", sales.validate_stock());
                Assert.Equal(Xamarin.Forms.Color.FromHex("#ffffcf"), sales.SaleItems[1].BackgroundColor);
                Assert.Equal(Xamarin.Forms.Color.White, sales.SaleItems[0].BackgroundColor);
            });
        }
    }
}
