using System.Collections;
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    /// <summary>
    /// All access goes through the shared connection lock, so concurrent callers are serialised.
    /// </summary>
    public class TransactionRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public TransactionRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        /// <summary>
        /// Creates a table in the sqlite3 repository if it doesn't already exist.
        /// </summary>
        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<Transaction>();
            }
        }

        /// <summary>
        /// Drops a table in the sqlite3 repository if it exists.
        /// </summary>
        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<Transaction>();
            }
        }

        public IEnumerable<Transaction> GetList(string accountNumber)
        {
            using (_db.Lock())
            {
                // The query runs while the lock is held and the result is returned after release.
                return _db.Query<Transaction>("SELECT * FROM [" + typeof(Transaction).Name + "] WHERE [AccountNumber] = ?",  accountNumber);
            }
        }

        public void SaveList(List<Transaction> receivedTransactions)
        {
            using (_db.Lock())
            {
                // The received list holds the transactions of all the user's accounts, so the
                // whole table is replaced.
                _db.DeleteAll<Transaction>();
                // Both steps run under one lock, so no read can see the table empty between the
                // delete and the insert.
                _db.InsertAll(receivedTransactions);
            }
        }
    }
}
