/*
 * Caches plan status records per account number in a SQLite table on the shared locked connection.
 * Reads return either all rows or the single row for one account. SaveList swaps the whole table
 * for the given list under one lock.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class PlanStatusRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public PlanStatusRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<PlanStatus>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<PlanStatus>();
            }
        }

        public IEnumerable<PlanStatus> GetList()
        {
            using (_db.Lock())
            {
				return _db.Query<PlanStatus>("SELECT * FROM [" + typeof(PlanStatus).Name + "] ");
            }
        }

		public PlanStatus Get(string accountNumber)
		{
			using (_db.Lock())
			{
#pragma warning disable S3876 // Do not change this
				// Null when the account has no row; more than one row for the account makes
				// SingleOrDefault throw.
				return _db.Query<PlanStatus>("SELECT * FROM [" + typeof(PlanStatus).Name + "] WHERE [AccountNumber] = ?", accountNumber).SingleOrDefault();

#pragma warning restore S3876 // Do not change this
			}
		}

		public void SaveList(IEnumerable<PlanStatus> plans)
        {
            using (_db.Lock())
            {
                // Statuses absent from the new list are dropped, not kept.
                _db.DeleteAll<PlanStatus>();
                _db.InsertAll(plans);
            }
        }

    }
}
