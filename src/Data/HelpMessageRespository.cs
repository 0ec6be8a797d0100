/*
 * Keeps help messages in a SQLite table behind the shared connection lock. SaveList replaces the
 * stored set wholesale, and GetList returns every row with no ordering.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    public class HelpMessageRespository
    {
        private readonly SQLiteConnectionWithLock _db;

        public HelpMessageRespository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<HelpMessage>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<HelpMessage>();
            }
        }

        public IEnumerable<HelpMessage> GetList()
        {
            using (_db.Lock())
            {
                return _db.Query<HelpMessage>("SELECT * FROM [" + typeof(HelpMessage).Name + "]");
            }
        }

        public void SaveList(IEnumerable<HelpMessage> messages)
        {
            using (_db.Lock())
            {
                // Clearing the table first makes SaveList a full replacement: rows missing from
                // the new list are gone afterwards, and an empty list leaves the table empty.
                _db.DeleteAll<HelpMessage>();
                _db.InsertAll(messages);
            }
        }
    }
}
