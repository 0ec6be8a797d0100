/*
 * Creates and drops the AppSettings table on a shared SQLite connection, holding the connection's
 * lock for each schema call.
 */
using SQLite;

namespace BralaVik.Data
{
    public class AppSettingsRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public AppSettingsRepository(SQLiteConnectionWithLock dbConn)
        {
            this._db = dbConn;
        }

        public void CreateTable()
        {
            // The lock is released when the using block ends, so it spans only this one statement.
            using (_db.Lock())
                _db.CreateTable<Models.AppSettings>();
        }

        public void DropTable()
        {
            using (_db.Lock())
                _db.DropTable<Models.AppSettings>();
        }
    }
}
