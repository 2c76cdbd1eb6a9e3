/*
 * Describes one sellable item as a SQLite row keyed by item_id, plus display properties derived
 * from it. Pic_URL combines the configured picture base URL with the file name, and the
 * cart-related properties look up this item's line in App.SalesDB.SaleItems to decide which
 * buttons to show.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace EASYKASIR.Models
{
    public class ItemKasir
    {
        [PrimaryKey]
        public int item_id { get; set; }
        public string name { get; set; }
        public string category { get; set; }
        public string item_number { get; set; }
        public string description { get; set; }
        public decimal cost_price { get; set; }
        public decimal unit_price { get; set; }
        public decimal reorder_level { get; set; }
        public decimal receiving_quantity { get; set; }
        public string pic_filename { get; set; }
        public string allow_alt_description { get; set; }
        public string is_serialized { get; set; }
        public string stock_type { get; set; }
        public string item_type { get; set; }
        public string tax_category_id { get; set; }
        public string deleted { get; set; }
        public string custom1 { get; set; }
        public string custom2 { get; set; }
        public string custom3 { get; set; }
        public string custom4 { get; set; }
        public string custom5 { get; set; }
        public string custom6 { get; set; }
        public string custom7 { get; set; }
        public string custom8 { get; set; }
        public string custom9 { get; set; }
        public string custom10 { get; set; }
        public string person_id { get; set; }
        public string company_name { get; set; }
        public string agency_name { get; set; }
        public string account_number { get; set; }
        public int location_id { get; set; }

        public decimal quantity { get; set; }

        /// <summary>
        /// The "#,##" format groups thousands, e.g. 15000 gives "15,000" with a comma separator
        /// culture; a price of 0 formats as an empty string.
        /// </summary>
        public string unit_price_in_currency { get => unit_price.ToString("#,##"); }

        

        public String Currency_Prefix { get => Constants.currency_sign_prefix; }

        public String Pic_URL
        {
            get
            {
                // Only an empty file name gets the placeholder image; a null name leaves just the
                // base URL, since concatenating null adds nothing.
                if(pic_filename == "") { return App.ConfigDB.Config.PicURL + "placeholder.png"; }
                return App.ConfigDB.Config.PicURL + pic_filename;
            }
        }

        public decimal Quantity_In_Cart 
        {
            get
            {
                // Linear scan that returns the quantity of the first cart line with this item_id,
                // or 0 when the item is not in the cart.
                foreach(SaleItem si in App.SalesDB.SaleItems)
                {
                    if(si.item_id == this.item_id) { return si.quantity_purchased; }
                }
                return 0;
            }
        }

        /// <summary>
        /// This and Show_AddReduce_Button are always opposites, switching once the cart quantity is
        /// above zero.
        /// </summary>
        public bool Show_AddOnly_Button { get { if (Quantity_In_Cart > 0) { return false; } else { return true; } } }

        public bool Show_AddReduce_Button { get { if (Quantity_In_Cart > 0) { return true; } else { return false; } } }

    }
}
