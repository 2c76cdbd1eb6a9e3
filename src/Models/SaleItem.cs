/*
 * Represents one cart line stored as a SQLite row and bound to the UI through
 * INotifyPropertyChanged. Display properties format prices and look up the item's name, number and
 * picture through App.ItemDB, so the item must exist there. The Quantity setter parses typed text
 * into quantity_purchased and raises a change for Subtotal so the line total refreshes.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using SQLite;
using System.Runtime.CompilerServices;

namespace EASYKASIR.Models
{
    public class SaleItem : INotifyPropertyChanged
    {
        Color _bgcolor;

        [PrimaryKey]
        public String sale_item_id { get; set; }

        public int sale_id { get; set; }

        public int item_id { get; set; }

        public int line { get; set; }

        public string description { get; set; }

        public string serial_number { get; set; }

        public decimal quantity_purchased { get; set; }

        public decimal discount_percent { get; set; }

        public decimal item_cost_price { get; set; }

        public decimal item_unit_price { get; set; }

        public int item_location { get; set; }

        public int print_option { get; set; }

        /// <summary>
        /// Unit price times quantity with thousands grouping and no decimals, e.g. 2500 and 3 give
        /// "7,500".
        /// </summary>
        public String Subtotal { get => (item_unit_price * quantity_purchased).ToString("#,0"); }

        /// <summary>
        /// GetItem returns null on an empty item table and throws for an unknown non-zero id, so
        /// this getter needs the item to be in the database.
        /// </summary>
        public string ItemName { get => App.ItemDB.GetItem(item_id).name; }

        public string ItemNumber { get => App.ItemDB.GetItem(item_id).item_number; }

        public string UnitPrice { get => item_unit_price.ToString("#,0"); }

        public string Quantity
        {
            get => quantity_purchased.ToString();
            set
            {
                string valuestring = value;

                // An emptied text box is read as zero; non-numeric text makes Convert.ToDecimal
                // throw a FormatException.
                if (valuestring == "") { valuestring = "0"; }

                App.Log(String.Format("New Value = {0}", valuestring));
                quantity_purchased = Convert.ToDecimal(valuestring);

                // Only Subtotal is announced as changed, since the text itself came from the bound
                // control.
                OnPropertyChanged(nameof(Subtotal));
            }
        }

        public String Pic_URL 
        {
            get
            {
                // Looks in the in-memory Items list; FindIndex gives -1 when the item is absent,
                // and indexing with -1 throws.
                int index = App.ItemDB.Items.FindIndex(a => a.item_id == this.item_id);

                return App.ItemDB.Items[index].Pic_URL;
            }
        }

        public String Currency_Prefix { get => Constants.currency_sign_prefix; }

        

        /// <summary>
        /// Fulfilling the PropertyChanged event handler for refreshing the list
        /// </summary>

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Read-only short names that mirror the stored fields above.
        /// </summary>
        public decimal quantity { get => quantity_purchased; }

        public decimal price { get => item_unit_price; }

        public decimal cost_price { get => item_cost_price; }

        public decimal discount { get => discount_percent; }

        /// <summary>
        /// Ignore keeps the UI colour out of the table columns; setting it raises a change so the
        /// row repaints.
        /// </summary>
        [Ignore]
        public Color BackgroundColor
        {
            get
            {
                return _bgcolor;
            }
            set
            {
                _bgcolor = value;

                OnPropertyChanged(nameof(BackgroundColor));
            }
        }
    }
}
