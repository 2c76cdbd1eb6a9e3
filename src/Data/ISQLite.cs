/*
 * Supplies the SQLiteConnection that each database controller fetches through DependencyService in
 * its constructor.
 */
using SQLite;

namespace EASYKASIR.Data
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
