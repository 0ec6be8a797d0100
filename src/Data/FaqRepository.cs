/*
 * Stores and reads Faq rows on a shared SQLite connection, holding the connection's lock for each
 * table operation. Reads come back sorted by Order, and saving replaces the whole table with the
 * given list.
 */
namespace BralaVik.Data
{
    using SQLite;
    using System.Collections.Generic;
    using BralaVik.Data.Models;

    public class FaqRepository
    {
        readonly SQLiteConnectionWithLock _db;

        public FaqRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<Faq>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<Faq>();
            }
        }

        public IEnumerable<Faq> GetList()
        {
            using (_db.Lock())
            {
                // CAST sorts Order numerically, so values stored as text such as 2 and 10 come out
                // as 2 then 10.
                return _db.Query<Faq>($"SELECT * FROM [{typeof(Faq).Name}] Order By CAST([Order] as int)");
            }
        }

        public void SaveList(IEnumerable<Faq> faqs)
        {
            using (_db.Lock())
            {
                // Clearing first makes the table hold exactly the passed list, and an empty list
                // leaves it empty.
                _db.DeleteAll<Faq>();
                _db.InsertAll(faqs);
            }
        }
    }
}
