using System.Collections;
using System.Collections.Generic;
using BralaVik.Data.Models;
using pltTransactionData = BralaVik.Data.Models.Transaction;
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
                _db.CreateTable<pltTransactionData>();
            }
        }

        /// <summary>
        /// Drops a table in the sqlite3 repository if it exists.
        /// </summary>
        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<pltTransactionData>();
            }
        }

        public IEnumerable<pltTransactionData> GetList(string accountNumber)
        {
            IEnumerable<pltTransactionData> result;
            using (_db.Lock())
            {
                // The query runs while the lock is held and the result is returned after release.
                var list = _db.Query<pltTransactionData>("SELECT * FROM [" + typeof(pltTransactionData).Name + "] WHERE [AccountNumber] = ?",  accountNumber);
                result = list;
            }
            return result;
        }

        public void SaveList(List<pltTransactionData> receivedTransactions)
        {
            using (_db.Lock())
            {
                // The whole table is cleared, not just the rows of one account, so saving a list
                // for one account also removes the stored history of every other account.
                _db.DeleteAll<pltTransactionData>();
                // Both steps run under one lock, so no read can see the table empty between the
                // delete and the insert.
                _db.InsertAll(receivedTransactions);
            }
        }
    }
}
