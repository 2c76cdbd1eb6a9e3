/*
 * Keeps one in-progress sale (the cart), with its line items and payments, in static fields shared
 * by every instance, edits it, posts it to a server and stores the finished sale in local SQLite.
 * Items and payments come in through add_item and add_payment, and get_total and validate_stock
 * read the cart. complete_sale builds the request through SerializeSales, posts it and, on a
 * usable server id, rewrites the ids, saves the three tables and calls reset_sale. Active_Sale,
 * SaleItems and Payments create their objects lazily, so after reset_sale the next access starts a
 * fresh cart. The three Save methods share one static lock.
 */
using EASYKASIR.Data;
using EASYKASIR.Models;

using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Essentials;
namespace EASYKASIR.Data
{
    public class SalesDBController
    {



        /// <summary>
        /// Static, so every SalesDBController instance sees and edits the same cart; reset_sale
        /// sets all three to null.
        /// </summary>
        static Sale active_sale;
        static List<SaleItem> active_saleitem;
        static List<Payment> active_payment;

        /// <summary>
        /// Serialises the local Save calls across all instances of this class; the other
        /// controllers use their own lockers.
        /// </summary>
        static object locker = new object();

        SQLiteConnection database;

        public SalesDBController()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();
            App.Log("Initializing Sales DB Controller");
            try
            {
                database.Table<Sale>().Count();
                App.Log("Sale table already exists");
            }
            catch (Exception e)
            {
                database.CreateTable<Sale>();
                App.Log("Sale table are created");
            }
            try
            {
                database.Table<SaleItem>().Count();
                App.Log("SaleItem table already exists");
            }
            catch (Exception e)
            {
                database.CreateTable<SaleItem>();
                App.Log("SaleItem table are created");
            }
            try
            {
                database.Table<Payment>().Count();
                App.Log("Payment table already exists");
            }
            catch (Exception e)
            {
                database.CreateTable<Payment>();
                App.Log("Payment table are created");
            }

            // Clears any cart left in the static fields by an earlier instance, so each new
            // controller starts with an empty sale.
            reset_sale();
        }

        /// <summary>
        /// Sums unit price × quantity × (1 − discount_percent) over the cart lines, so
        /// discount_percent is a fraction: price 10000, quantity 2 and discount 0.1 give 18000. An
        /// empty cart gives 0.
        /// </summary>
        public decimal get_total(Sale sale = null)
        {
            decimal total = 0;
            decimal subtotal = 0;
            if (sale == null)
            {
                sale = Active_Sale;
            }
            foreach (SaleItem item in SaleItems)
            {
                subtotal = item.item_unit_price * item.quantity_purchased * (1 - item.discount_percent);
                total += subtotal;
            }
            return total;
        }

        /// <summary>
        /// Takes qty off the first cart line with the same item_id and drops the line once fewer
        /// than 1 unit remains: 3 minus 2 leaves a line of 1, while 1.5 minus 1 removes it. An item
        /// not in the cart is ignored.
        /// </summary>
        public void remove_item(ItemKasir item, decimal qty)
        {
            int index = SaleItems.FindIndex((i) => { return i.item_id == item.item_id; });
            if(index > -1)
            {
                SaleItems[index].quantity_purchased -= qty;
                if(SaleItems[index].quantity_purchased < 1)
                {
                    SaleItems.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Same steps as the ItemKasir overload, matching only on the item_id of the given line.
        /// </summary>
        public void remove_item(SaleItem item, decimal qty)
        {
            int index = SaleItems.FindIndex((i) => { return i.item_id == item.item_id; });
            if (index > -1)
            {
                SaleItems[index].quantity_purchased -= qty;
                if (SaleItems[index].quantity_purchased < 1)
                {
                    SaleItems.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Checks every cart line against the quantity stored in App.ItemDB and returns one message
        /// per line that orders more than stock, joined with CRLF, or an empty string when all fit.
        /// It also sets each line's BackgroundColor, so a line corrected since the last check loses
        /// its highlight.
        /// </summary>
        public string validate_stock()
        {
            string result = "";
            foreach(SaleItem i in SaleItems)
            {
                ItemKasir itemdb = App.ItemDB.GetItem(i.item_id);
                if (i.quantity_purchased > itemdb.quantity)
                {
                    if(result != "")
                    {
                        result = result + "\r\n";
                    }
                    result = result + string.Format("Order Item {0} sebanyak {1} melebihi stock ({2})", i.ItemName, i.quantity_purchased, itemdb.quantity);
                    i.BackgroundColor = Constants.BackgroundHighlight;
                }
                else
                {
                    i.BackgroundColor = Constants.BackgroundColor;
                }
            }
            return result;
        }
        /// <summary>
        /// Merges by item_id: a repeated item only gains quantity and keeps the discount from its
        /// first add. A new line copies the item's cost and unit price, takes line = count + 1, and
        /// gets sale_item_id in the form "sale_id_item_id", e.g. sale 5 and item 12 give "5_12".
        /// </summary>
        public void add_item(ItemKasir item, decimal qty, decimal discount)
        {
            App.Log(string.Format("Adding {0}x {1} to the cart", qty, item.name));
            // check existing cart item
            int index = FindItemIndexInCart(item);
            if(index > -1)
            {
                // continue to add quantity
                App.Log("Item is already inside cart. Adding quantity instead");
                SaleItems[index].quantity_purchased += qty;
                App.Log(string.Format("New quantity = {0}", SaleItems[index].quantity_purchased));
            }
            else
            {
                App.Log("Item is new in cart.. creating new cart line item");
                SaleItem new_saleline = new SaleItem();
                // calculate id
                new_saleline.sale_id = Active_Sale.sale_id;
                new_saleline.item_id = item.item_id;
                new_saleline.sale_item_id = Active_Sale.sale_id.ToString() + "_" + item.item_id.ToString();
                new_saleline.line = SaleItems.Count + 1;
                new_saleline.quantity_purchased = qty;
                new_saleline.discount_percent = discount;
                new_saleline.item_cost_price = item.cost_price;
                new_saleline.item_unit_price = item.unit_price;
                new_saleline.item_location = 1;
                new_saleline.print_option = 0;

                App.Log("Adding new item to cart");
                SaleItems.Add(new_saleline);
                App.Log(string.Format("Item added. Total item in cart: {0}", SaleItems.Count));
            }
        }

        /// <summary>
        /// Unlike the ItemKasir overload, a new line is the passed object itself: its id, line,
        /// quantity, discount, location and print fields are overwritten before it is added, and
        /// its prices are used as given.
        /// </summary>
        public void add_item(SaleItem item, decimal qty, decimal discount)
        {
            App.Log(string.Format("Adding {0}x {1} to the cart", qty, item.ItemName));
            // check existing cart item
            int index = SaleItems.FindIndex((a) => { return a.item_id == item.item_id; });
            if (index > -1)
            {

                // continue to add quantity
                App.Log("Item is already inside cart. Adding quantity instead");
                SaleItems[index].quantity_purchased += qty;
                App.Log(string.Format("New quantity = {0}", SaleItems[index].quantity_purchased));
            }
            else
            {

                App.Log("Item is new in cart.. creating new cart line item");
                // calculate id
                item.sale_item_id = Active_Sale.sale_id.ToString() + "_" + item.item_id.ToString();
                item.line = SaleItems.Count + 1;
                item.quantity_purchased = qty;
                item.discount_percent = discount;
                item.item_location = 1;
                item.print_option = 0;
                App.Log("Adding new item to cart");
                SaleItems.Add(item);
                App.Log(string.Format("Item added. Total item in cart: {0}", SaleItems.Count));
            }
        }
        /// <summary>
        /// Keeps a single payment: any existing one is cleared before the new one is added, so a
        /// second call replaces the amount and method. payment_id starts as "-1" and complete_sale
        /// later sets it to "sale_id_index".
        /// </summary>
        public void add_payment(decimal paymentValue, string paymentMethod)
        {
            App.Log(string.Format("Adding Payment {0} with value of {1}", paymentMethod, paymentValue));
            Payment new_pay = new Payment();
            new_pay.payment_amount = paymentValue;
            new_pay.payment_type = paymentMethod;
            new_pay.sale_id = Active_Sale.sale_id;
            new_pay.payment_id = "-1";
            App.Log("New Payment Created");
            if(Payments.Count > 0)
            {
                Payments.Clear();
            }
            Payments.Add(new_pay);
            App.Log("New Payment Added");
        }

        /// <summary>
        /// Returns the cart index of the line with this item_id, or -1 when none matches.
        /// </summary>
        public int FindItemIndexInCart(ItemKasir item)
        {
            return SaleItems.FindIndex((a) => { return a.item_id == item.item_id; });
        }

        /// <summary>
        /// Created on first read and recreated after reset_sale sets it to null, so readers never
        /// get null; assigning a list replaces the shared cart lines.
        /// </summary>
        public List<SaleItem> SaleItems
        {
            get
            {
                if (active_saleitem == null)
                {
                    active_saleitem = new List<SaleItem>();
                }
                return active_saleitem;
            }
            set { active_saleitem = value; }
        }

        /// <summary>
        /// Same lazy pattern as SaleItems, for the shared payment list.
        /// </summary>
        public List<Payment> Payments
        {
            get
            {
                if(active_payment == null)
                {
                    active_payment = new List<Payment>();
                }
                return active_payment;
            }
            set { active_payment = value; }
        }

        /// <summary>
        /// Builds the POST body. With no arguments it uses the active cart; if only some arguments
        /// are given it records which are null in App.LastError and returns null. The lines' and
        /// payments' sale_id are set to -1 in place, so with no arguments the active cart itself
        /// carries -1 until complete_sale writes the server id back.
        /// </summary>
        API_Sales_Model SerializeSales(Sale sale = null, List<SaleItem> saleitems = null, List<Payment> payments = null)
        {
            if(sale == null && saleitems == null && payments == null)
            {
                sale = Active_Sale;
                saleitems = SaleItems;
                payments = Payments;
            }
            else if (sale == null || saleitems == null || payments == null)
            {
                App.LastError = string.Format("Incomplete parameters passed for api encapsulation\nSale null?{0}\nSaleItemn null?{1}\nPayment null?{2}", sale == null, saleitems == null, payments == null);
                return null;
            }
            
            API_Sales_Model Result = new API_Sales_Model();
            // Needs a stored token, since the API key is read straight from
            // App.TokenDB.GetToken().
            Result.api_key = App.TokenDB.GetToken().api_key;
            Result.employee_id = sale.employee_id;
            // sale_id, sale_status and sale_type are sent as the fixed values -1, 0 and 0.
            Result.sale_id = -1;
            

            Result.sale_status = 0;
            Result.sale_type = 0;


            for (int i = 0; i < saleitems.Count; i++)
            {
                saleitems[i].sale_id = -1;
            }
            for (int i = 0; i < payments.Count; i++)
            {
                payments[i].sale_id = -1;
            }
            Result.payments = payments;
            Result.items = saleitems;

            return Result;
        }

        /// <summary>
        /// Returns the server's sale id. It returns -1 when serialisation fails, the post throws,
        /// the response is null or its data is "-1". Local saving and the cart reset happen only
        /// after a usable id; that id is returned even when the local save fails.
        /// </summary>
        public async Task<int> complete_sale()
        {
            // Uses the active cart, since no arguments are passed; null here means the request
            // could not be built.
            API_Sales_Model sales = SerializeSales();
            if (sales == null)
            {
                App.Log("Failed preparing sales");
                return -1;
            }
            else
            {
                string json = JsonConvert.SerializeObject(sales);
                App.Log(json);
                string url = App.ConfigDB.Config.PostSaleURL;
                try
                {
                    App.Log(string.Format("Posting sale info to {0}", url));
                    // Exceptions from the post, or from converting the response below, end in the
                    // bare catch and give -1 with the cart left intact.
                    API_Response response = await App.RestService.PostResponse<API_Response>(url, json);
                    App.Log(string.Format("Response not null? {0}", response != null));
                    if (response != null)
                    {
                        App.Log(string.Format("Response data = {0}", response.data));
                        if (response.data != "-1")
                        {
                            // response.data must be an integer string; any other text makes
                            // Convert.ToInt32 throw, which the outer catch turns into -1.
                            int sale_id = Convert.ToInt32(response.data);
                            // reassign SaleID
                            App.Log("Reassign ID Sale Items and Payment");
                            // Example: data "37" gives sale 37, line ids "37_<item_id>" and
                            // payment ids "37_0", "37_1" and so on by list position.
                            Active_Sale.sale_id = sale_id;
                            for (int i = 0; i < SaleItems.Count; i++)
                            {
                                SaleItems[i].sale_id = sale_id;
                                SaleItems[i].sale_item_id = string.Format("{0}_{1}", sale_id, SaleItems[i].item_id);
                            }
                            for (int i = 0; i < Payments.Count; i++)
                            {
                                Payments[i].sale_id = sale_id;
                                Payments[i].payment_id = string.Format("{0}_{1}", sale_id, i);
                            }
                            App.Log("Saving Sale to local DB");
                            // The ids must be reassigned before saving so the local rows match the
                            // server. reset_sale must come last because it drops the lists being
                            // saved. The server already holds the sale, so a failed local save is
                            // logged and the cart is still reset, so a retry posts no second sale.
                            try
                            {
                                SaveSale(Active_Sale);
                                App.Log("Saving Sale Items to local DB");
                                SaveSaleItem(SaleItems);
                                App.Log("Saving Payments to local DB");
                                SavePayment(Payments);
                            }
                            catch (Exception ex)
                            {
                                App.Log(string.Format("EXCEPTION CAUGHT: {0}\n{1}\n{2}", ex.Message, ex.InnerException, ex.StackTrace));
                            }
                            reset_sale();
                            return sale_id;
                        }
                    }
                    // Reached when the response is null or its data is "-1"; the cart is kept so
                    // the sale can be sent again.
                    App.Log(App.LastError);
                }
                catch
                {
                    return -1;
                }
                return -1;
            }
        }

        /// <summary>
        /// Nulls rather than empties the state, so the next access through the properties rebuilds
        /// it; the next Active_Sale read also takes a new id from the Sale row count and the
        /// current user.
        /// </summary>
        public void reset_sale()
        {
            Active_Sale = null;
            SaleItems = null;
            Payments = null;
        }

        /// <summary>
        /// Replaces the state with empty objects at once. The new Sale is assigned directly, so it
        /// skips the getter's id and employee_id assignment.
        /// </summary>
        public void DeleteActiveSale()
        {
            Active_Sale = new Sale();
            active_saleitem = new List<SaleItem>();
            active_payment = new List<Payment>();
        }

        /// <summary>
        /// The next local id is the row count plus one: with 4 saved sales the next is 5. Only the
        /// local table is consulted.
        /// </summary>
        public int generateNewSaleID ()
        {
            return database.Table<Sale>().Count() + 1;
        }

        /// <summary>
        /// Inserts only a sale with a nonzero id and returns the Insert result; an id of 0 gives -1
        /// without writing.
        /// </summary>
        public int SaveSale(Sale sale)
        {
            lock (locker)
            {
                if (sale.sale_id != 0)
                {
                    return database.Insert(sale);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Inserts all lines in one transaction (the second InsertAll argument) and returns the row
        /// count; an empty list gives -1.
        /// </summary>
        public int SaveSaleItem(List<SaleItem> saleitem)
        {
            lock (locker)
            {
                if (saleitem.Count > 0)
                {
                    return database.InsertAll(saleitem, true);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Same as SaveSaleItem, for payments.
        /// </summary>
        public int SavePayment(List<Payment> payment)
        {
            lock (locker)
            {
                if (payment.Count > 0)
                {
                    return database.InsertAll(payment, true);
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Created on first access: the id comes from generateNewSaleID and employee_id from
        /// App.UserDB.Active_User, so a user must be loaded before a sale starts.
        /// </summary>
        public Sale Active_Sale
        {
            get
            {
                if (active_sale == null)
                {
                    active_sale = new Sale();
                    active_sale.sale_id = generateNewSaleID();
                    active_sale.employee_id = App.UserDB.Active_User.id;
                }
                return active_sale;
            }
            set { active_sale = value; }
        }
    }
}
