/*
 * Keeps Tip rows in a SQLite table, holding the shared connection's lock around each operation so
 * callers sharing that lock don't interleave.
 */
using SQLite;
using System.Collections.Generic;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class TipRepository
    {
        readonly SQLiteConnectionWithLock _db;

        public TipRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using(_db.Lock())
                _db.CreateTable<Tip>();
        }

        public void DropTable()
        {
            using (_db.Lock())
                _db.DropTable<Tip>();
        }

        public IEnumerable<Tip> GetList()
        {
            // Casting Order to int sorts numerically, so 10 follows 2 instead of preceding it as
            // text would.
            using (_db.Lock())
                return _db.Query<Tip>("SELECT * FROM [" + typeof(Tip).Name + "] Order By CAST([Order] as int)");
        }

        public void SaveList(IEnumerable<Tip> tips)
        {
            using (_db.Lock())
            {
                // Replaces the whole table under one lock; the true flag runs the inserts in a
                // transaction.
                _db.DeleteAll<Tip>();
                _db.InsertAll(tips, true);
            }
        }
    }
}
