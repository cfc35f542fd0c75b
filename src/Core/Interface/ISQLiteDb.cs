/*
 * Contract that supplies an asynchronous sqlite-net connection to the database.
 */
using SQLite;

namespace DipendenteAppCross.Core.Interface
{
    public interface ISQLiteDb
    {
        SQLiteAsyncConnection GetConnection();
    }
}
