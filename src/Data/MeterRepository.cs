/*
 * Stores meters in SQLite grouped by account number, all under the connection lock. GetList and
 * SaveList work on one account at a time, so refreshing one account's meters leaves other accounts
 * untouched. GetByMeterNumber looks up a single meter across all accounts.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;
using System.Linq;

namespace BralaVik.Data
{
    public class MeterRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public MeterRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<Meter>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<Meter>();
            }
        }

        public Meter GetByMeterNumber(string meterNumber)
        {
            using (_db.Lock())
            {
                // SingleOrDefault returns null for an unknown number and throws if two stored rows
                // share it.
                var meter = (from l in _db.Query<Meter>
                    ("SELECT * FROM [" + typeof(Meter).Name + "] WHERE [MeterNumber] = ?", meterNumber)
                    select l).SingleOrDefault();

                return meter;
            }
        }

        public IEnumerable<Meter> GetList(string accountNumber)
        {
            using (_db.Lock())
            {
                return _db.Query<Meter>("SELECT * FROM [" + typeof(Meter).Name +
                                        "] WHERE AccountNumber = ?", accountNumber);
            }
        }

        public void SaveList(IEnumerable<Meter> meterList, string accountNumber)
        {
            using (_db.Lock())
            {
                // Only this account's rows are deleted: saving account A removes A's old meters
                // but keeps B's. The inserted list is not checked against accountNumber.
                _db.Execute("DELETE FROM [" + typeof(Meter).Name + "] WHERE AccountNumber = ?", accountNumber);
                _db.InsertAll(meterList);
            }
        }
    }
}
