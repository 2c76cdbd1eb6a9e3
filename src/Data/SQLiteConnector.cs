using System;
using System.IO;
using SQLite;
using Xamarin.Forms;
using EASYKASIR.Data;

[assembly: Dependency(typeof(SQLiteConnector))]
namespace EASYKASIR.Data
{
    /// <summary>
    /// Opens the app's SQLite file in the user's local application data folder.
    /// </summary>
    public class SQLiteConnector : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLiteConnection(Path.Combine(folder, "EASYKASIR.db3"));
        }
    }
}
