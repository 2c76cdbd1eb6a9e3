/*
 * Stores the signed-in user in a local User table and caches it in a static field shared by all
 * instances. Active_User reads the first row on demand, SaveUser updates or inserts depending on
 * the id, and DeleteActiveUser clears both the cache and the table.
 */
using System;
using SQLite;
using EASYKASIR.Data;
using EASYKASIR.Models;
using System.Linq;
using Xamarin.Forms;


namespace EASYKASIR.Data
{
    public class UserDBController
    {
        static object locker = new object();
        static User active_user;
        SQLiteConnection database;

        public UserDBController()
        {
            database = DependencyService.Get<ISQLite>().GetConnection();
            try
            {
                database.Table<User>().Count();
            }
            catch (Exception e)
            {
                database.CreateTable<User>();
            }
        }

        public User Active_User {
            get {
                // Loads lazily from GetUser; if the table is empty the cache stays null and the
                // table is queried again on the next read.
                if (active_user == null)
                {
                active_user =  GetUser();
                }
                return active_user;
            }
            set { active_user = value; }
        }

        public User GetUser()
        {
            lock (locker)
            {
                App.Log(string.Format("User count in DB: {0}", database.Table<User>().Count()));
                if (database.Table<User>().Count() == 0)
                {
                    // table is empty
                    return null;
                }
                else
                {
                    // return first user
                    return database.Table<User>().First();
                }
            }
        }
        /// <summary>
        /// A nonzero id is treated as an existing row and updated, returning that id; id 0 is
        /// inserted and the Insert result, a row count, is returned instead.
        /// </summary>
        public int SaveUser(User user)
        {
            lock (locker)
            {
                if (user.id != 0)
                {
                    database.Update(user);
                    return user.id;
                }
                else
                {
                    return database.Insert(user);
                }
            }
        }
        /// <summary>
        /// Deletes by primary key; the cached active_user is left as it is.
        /// </summary>
        public int DeleteUser(int id)
        {
            lock (locker)
            {
                return database.Delete<User>(id);
            }
        }

        public void DeleteActiveUser()
        {
            this.Active_User = null;
            lock (locker)
            {
                database.Execute("DELETE FROM User");
            }
        }
    }
}
