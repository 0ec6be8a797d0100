/*
 * Caches ledger records in SQLite under the connection lock. SaveList replaces the whole table,
 * and lookups go by account number and consumer number.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    public class MilaTroLedgerRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public MilaTroLedgerRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<MilaTroLedgers>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<MilaTroLedgers>();
            }
        }

        public IEnumerable<MilaTroLedgers> GetList()
        {
            using (_db.Lock())
            {
                return _db.Query<MilaTroLedgers>("SELECT * FROM [" + typeof(MilaTroLedgers).Name + "] ");
            }
        }

        public MilaTroLedgers GetByPropertyID(string accountNumber, string propertyId)
        {
            using (_db.Lock())
            {
                // propertyId is compared with ConsumerNumber. Unlike a FirstOrDefault lookup,
                // SingleOrDefault throws when two ledgers match the same pair; it returns null
                // when none do.
                return (from l in _db.Query<MilaTroLedgers>("SELECT * FROM [" + typeof(MilaTroLedgers).Name + "] WHERE [AccountNumber] = ? AND" + " [ConsumerNumber] = ?", accountNumber, propertyId)
                     select l).SingleOrDefault();
            }
        }

        public void SaveList(IEnumerable<MilaTroLedgers> ledgers)
        {
            using (_db.Lock())
            {
                // Ledgers for every account are removed before the new list is inserted, so an
                // empty list clears the table.
                _db.DeleteAll<MilaTroLedgers>();
                _db.InsertAll(ledgers);
            }
        }
    }
}
