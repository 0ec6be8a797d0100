/*
 * Stores one prepaid balance row per account number in SQLite on the shared locked connection.
 * Save replaces only the row for the balance's own account and leaves other accounts' rows
 * untouched. GetBalance reads that row back, or null.
 */
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class PrepaidBalanceRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public PrepaidBalanceRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<PrepaidBalance>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<PrepaidBalance>();
            }
        }

        public PrepaidBalance GetBalance(string accountNumber)
        {
            using (_db.Lock())
            {
#pragma warning disable S3876 // Do not change this
				return _db.Query<PrepaidBalance>("SELECT * FROM [" + typeof(PrepaidBalance).Name + "] WHERE [AccountNumber] = ?", accountNumber).SingleOrDefault();
				
#pragma warning restore S3876 // Do not change this
			}
		}

        public void Save(PrepaidBalance balance)
        {
            using (_db.Lock())
            {
                // Deleting by AccountNumber before inserting keeps one row per account, so
                // GetBalance's SingleOrDefault does not meet duplicates written through Save.
                _db.Execute("DELETE FROM [" + typeof(PrepaidBalance).Name + "] WHERE AccountNumber = ?", balance.AccountNumber);
                _db.Insert(balance);
            }
        }
    }
}
