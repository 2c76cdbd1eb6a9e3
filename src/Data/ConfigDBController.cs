/*
 * Keeps one Config row in the local SQLite database and shares it through a static field. The
 * constructor loads the stored row or falls back to a new Config, and SaveConfig rewrites the
 * table so it holds only the row it is given.
 */
using System;
using System.Linq;
using SQLite;
using Xamarin.Forms;
using EASYKASIR.Models;


namespace EASYKASIR.Data
{
    public class ConfigDBController
    {
        private SQLiteConnection database;
        private static object locker = new object();

        /// <summary>
        /// Static, so every instance sees whichever Config the latest constructor loaded.
        /// </summary>
        private static Config _config;

        public ConfigDBController()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();
            //make sure table exists
            try
            {
                // First throws when the table is missing or empty; either way the catch creates
                // the table and starts from a default Config.
                _config = database.Table<Config>().First();
            }
            catch (Exception)
            {
                database.CreateTable<Config>();
                _config = new Config();
            }
        }

        public Config Config
        {
            get { return _config; }
        }


        public void SaveConfig( Config config=null)
        {
            // With no argument the shared Config is saved, so edits made through the Config
            // property can be persisted.
            if (config == null) config = _config;

            if (database.Table<Config>().Count() > 0)
            { //remove record since can only be one row in this table
                database.Execute("DELETE FROM Config");
            }
            //save to local db
            database.Insert(config);
        }
    }
}
