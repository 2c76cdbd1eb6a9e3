/*
 * Stores the API token in a local Token table and caches it in a static field shared by all
 * instances. GetToken reads the first row and Active_Token caches that read. SaveToken replaces
 * whatever is stored, and the delete methods clear the table, with DeleteActiveToken also clearing
 * the cache.
 */
using EASYKASIR.Data;
using EASYKASIR.Models;

using SQLite;

using System;
using System.Linq;
using Xamarin.Forms;

namespace EASYKASIR.Data
{
    public class TokenDBController
    {
        static object locker = new object();
        /// <summary>
        /// Cache behind Active_Token; the DeleteToken overloads leave it as it is, while
        /// DeleteActiveToken and the setter change it.
        /// </summary>
        static Token active_token;
        SQLiteConnection database;

        public TokenDBController()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();
            App.Log("Initializing Token DB Controller");
            try
            {
                // Same probe as the other controllers: a missing table makes Count throw and the
                // catch creates it.
                database.Table<Token>().Count();
                App.Log("Token Table already exists");
            }
            catch (Exception e)
            {
                database.CreateTable<Token>();
                App.Log("Token Table just created");
            }
        }

        public Token GetToken()
        {
            try
            {
                lock (locker)
                {

                    // Returns null on an empty table, else the first row; since SaveToken clears
                    // the table first, there is at most one.
                    if (database.Table<Token>().Count() == 0)
                    {
                        // table is empty
                        return null;
                    }
                    else
                    {
                        // return first token
                        return database.Table<Token>().First();
                    }
                }
            }
            catch(Exception e)
            {
                
                throw e;
            }
        }
        /// <summary>
        /// Deletes every stored token first, so saving replaces rather than adds; returns the
        /// Insert result.
        /// </summary>
        public int SaveToken(Token token)
        {
            lock (locker)
            {
                App.Log(string.Format("Saving Token ID = {0} to local DB", token.id));
                // clear existing token
                if (database.Table<Token>().Count() > 0)
                {
                    database.Execute("DELETE FROM Token");
                    return database.Insert(token);
                }
                return database.Insert(token);
            }
        }
        public int DeleteToken(int id)
        {
            lock (locker)
            {
                return database.Delete<Token>(id);
            }
        }
        public void DeleteToken()
        {
            lock (locker)
            {
                database.Execute("DELETE FROM Token");
            }
        }

        public Token Active_Token
        {
            get {
                // A null result from an empty table is not cached, so each read queries again
                // until a token is saved.
                if(active_token == null)
                {
                    active_token = GetToken();
                }
                return active_token; 
            }
            set { active_token = value; }
        }

        public void DeleteActiveToken()
        {
            // Clears the cache before the table so the next Active_Token read finds the empty
            // table and returns null.
            this.Active_Token = null;
            lock (locker)
            {
                database.Execute("DELETE FROM Token");
            }
        }
    }
}
