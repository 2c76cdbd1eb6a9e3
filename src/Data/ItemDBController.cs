/*
 * Keeps a local SQLite copy of the item master data and an in-memory list used for searching.
 * LoadItemDB fetches the items from the server with the active token's api_key, replaces the
 * table's contents with them and also makes them the shared Items list, which Filter searches
 * without touching the database. The other methods read or write single rows, each under a lock on
 * one static object shared by all instances of this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using EASYKASIR.Models;
using Newtonsoft.Json;

using System.Threading.Tasks;
using Xamarin.Essentials;

namespace EASYKASIR.Data
{
    public class ItemDBController
    {
        private SQLiteConnection database;
        private static object locker = new object();

        /// <summary>
        /// Static backing list, so every instance filters the same items that the last LoadItemDB
        /// stored.
        /// </summary>
        private static List<ItemKasir> active_items;

        public ItemDBController()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();

            //make sure table exists
            database.CreateTable<ItemKasir>();
        }

        public ItemKasir GetItem(int id)
        {
            lock (locker)
            {

                // An empty table returns null before First is reached, because First throws when
                // no row exists.
                if (database.Table<ItemKasir>().Count() == 0)
                {//table is empty
                    return null;
                }

                if (id == 0)
                { //get a random first product
                    return database.Table<ItemKasir>().First();
                }
                else
                { //get the product as requested
                    // First throws if no row has this id, so an unknown non-zero id raises an
                    // exception rather than returning null.
                    return database.Table<ItemKasir>().Where(a => a.item_id == id).First();
                }
            }
        }

        /// <summary>
        /// Returns 1 on success and -1 on any failure, with App.LastError set to the server message
        /// or exception text.
        /// </summary>
        public async Task<int> LoadItemDB()
        {
            try
            {
                App.Log("Initializing DB for Penjualan");

                Token token = App.TokenDB.Active_Token;

                App.Log(String.Format("Token Null? {0}", token == null));
                // The api_key travels as a query string parameter, e.g. GetItemURL followed by
                // "?api_key=" and the key; a null token throws here and ends in the catch below.
                var weburl = App.ConfigDB.Config.GetItemURL + "?api_key=" + token.api_key;

                App.Log(String.Format("Retrieving Item Master Data from {0}", App.ConfigDB.Config.GetItemURL));
                var response = await App.RestService.GetResponse<API_Response>(weburl);

                if(response == null) { App.Log("Request failed"); return -1; }

                App.Log(String.Format("Response status {0}", response.success));

                if (!response.success) { App.Log("Response came back with error"); App.LastError = response.message; return -1; }


                // The response's data field is itself a JSON string holding the item array, so it
                // is deserialized a second time.
                List<ItemKasir> list_item = JsonConvert.DeserializeObject<List<ItemKasir>>(response.data);

                //Operation to save data to the database
                App.Log(String.Format("Saving {0} Items to database", list_item.Count));
                // SaveItem deletes all existing rows before inserting, so the table ends up
                // matching the downloaded list exactly.
                int op = SaveItem(list_item);

                // The in-memory list is replaced only after the database write, so Filter works on
                // the same set that was stored.
                this.Items = list_item;
                App.Log(String.Format("Saving to DB Response: {0}", op));

                await Task.Delay(3000);

                //return successful
                return 1;
            }
            catch(Exception ex)
            {
                App.Log("Error initializing Item DB");
                App.LastError = ex.Message + ex.StackTrace;

                return -1;
            }
        }


        /// <summary>
        /// Local, active Items database to be filtered
        /// </summary>
        public List<ItemKasir> Items
        {
            get 
            { 
                // Created lazily so callers get an empty list, not null, before any load.
                if (active_items == null ) { active_items = new List<ItemKasir>(); }
                return active_items;
            }
            set { active_items = value; }
        }


        //get count of item database
        public int Count
        {
            get
            {
                lock (locker)
                {
                    return database.Table<ItemKasir>().Count();
                }
            }
        }


        /// <summary>
        /// Gets a list of all items in the database
        /// </summary>
        /// <returns></returns>
        public List<ItemKasir> GetAll()
        {
            lock (locker)
            {
                return database.Table<ItemKasir>().ToList();
            }
        }

        /// <summary>
        /// Returns items that matches the filter
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public List<ItemKasir> Filter(String query)
        {
            List<ItemKasir> list_query = new List<ItemKasir>();

            // Searches the in-memory Items, not the database, so results reflect the last
            // LoadItemDB or assignment to Items.
            foreach (var item in Items)
            {
                // Case-insensitive substring match on the name; an empty query matches every item
                // because Contains with an empty string is true.
                if (item.name.ToLower().Contains(query.ToLower())) {
                    
                    App.Log("Valid");

                    list_query.Add(item);
                }
                else if(item.item_number != null && item.item_number.ToLower().Contains(query.ToLower()))
                {
                    list_query.Add(item);
                }
            }

            return list_query;
        }

        public int SaveItem(ItemKasir item)
        {
            lock (locker)
            {
                // A non-zero id is treated as an existing row and updated; this returns the id
                // itself.
                if (item.item_id != 0)
                {
                    database.Update(item);
                    return item.item_id;
                }
                else
                {
                    // For a zero id this returns Insert's result, which sqlite-net gives as the
                    // number of rows added.
                    return database.Insert(item);
                }
            }
        }


        public int SaveItem(List<ItemKasir> list_item)
        {
            lock (locker)
            {

                //lets remove existing Items -- since its an update routine, we dont want potentially deleted items consoldiating with the new ones
                if (database.Table<ItemKasir>().Count() != 0)
                {
                    App.Log("Purging existing item rows in database");
                    database.Execute("DELETE FROM ItemKasir");
                }


                // Returns the number of rows inserted; the delete and the insert run under the
                // same lock, so no other call on this class sees a half-replaced table.
                return database.InsertAll(list_item);

            }
        }

        public int DeleteItem(int item_id)
        {
            lock (locker)
            {
                // Deletes by primary key and returns the number of rows removed, 0 if the id was
                // not present.
                return database.Delete<ItemKasir>(item_id);
            }
        }
    }
}
