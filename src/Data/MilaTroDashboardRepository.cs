/*
 * Caches dashboard records in SQLite under the connection lock. SaveList replaces them as a whole,
 * and reads return either every row or the row for one pair of account number and consumer number.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    public class MilaTroDashboardRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public MilaTroDashboardRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<MilaTroDashboard>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<MilaTroDashboard>();
            }
        }

        public IEnumerable<MilaTroDashboard> GetList()
        {
            using (_db.Lock())
            {
                return _db.Query<MilaTroDashboard>("SELECT * FROM [" + typeof(MilaTroDashboard).Name + "] ");
            }
        }

        public MilaTroDashboard GetByPropertyID(string accountNumber, string propertyId)
        {
            using (_db.Lock())
            {
                // The propertyId argument is matched against ConsumerNumber. FirstOrDefault
                // returns the first of several matching rows instead of throwing, and null when
                // none match.
                return (from l in _db.Query<MilaTroDashboard>
                        ("SELECT * FROM [" + typeof(MilaTroDashboard).Name + "] WHERE [AccountNumber] = ? AND" + " [ConsumerNumber] = ?", accountNumber, propertyId)
                    select l).FirstOrDefault();
            }
        }

        public void SaveList(IEnumerable<MilaTroDashboard> dashboards)
        {
            using (_db.Lock())
            {
                // Deleting everything first means dashboards for accounts absent from the new list
                // are dropped too, and an empty list clears the table.
                _db.DeleteAll<MilaTroDashboard>();
                _db.InsertAll(dashboards);
            }
        }
    }
}
