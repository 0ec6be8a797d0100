/*
 * Holds billing balances per account in SQLite, read one account at a time or all at once, and
 * replaced wholesale by SaveList. Each method takes the connection lock only around its own query.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class BillingBalanceRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public BillingBalanceRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<BillingBalance>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<BillingBalance>();
            }
        }

        /// <summary>
        /// FirstOrDefault returns null when the account has no row, and returns the first matching
        /// row if there are several.
        /// </summary>
        public BillingBalance GetBalance(string accountNumber)
        {
            BillingBalance balance;
            using (_db.Lock())
            {
                balance = _db.Query<BillingBalance>("SELECT * FROM [BillingBalance] WHERE AccountNumber = ?", accountNumber).FirstOrDefault();
            }
            return balance;
        }

        public List<BillingBalance> GetBalances()
        {
            List<BillingBalance> balance;
            using (_db.Lock())
            {
                balance = _db.Query<BillingBalance>("SELECT * FROM [BillingBalance]");
            }
            return balance;
        }

        /// <summary>
        /// Deletes every stored balance before inserting the new list, so accounts missing from the
        /// list lose their balance.
        /// </summary>
        public void SaveList(List<BillingBalance> billingBalances)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<BillingBalance>();
                _db.InsertAll(billingBalances, true);
            }
        }



    }
}
