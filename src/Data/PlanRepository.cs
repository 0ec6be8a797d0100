/*
 * Caches plans in a SQLite table on the shared locked connection, readable in full or by PlanCode.
 * SaveList replaces the whole table with the given plans under one lock.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class PlanRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public PlanRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<Plan>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<Plan>();
            }
        }

        public IEnumerable<Plan> GetList()
        {
            using (_db.Lock())
            {
				return _db.Query<Plan>("SELECT * FROM [" + typeof(Plan).Name + "] ");
            }
        }

		public Plan GetByPlanCode(string planCode)
		{
			using (_db.Lock())
			{
#pragma warning disable S3876 // Do not change this
				// Returns null when no plan has the code and throws if several share it, since
				// SaveList does not check for duplicate codes.
				return _db.Query<Plan>("SELECT * FROM [" + typeof(Plan).Name + "] WHERE [PlanCode] = ?", planCode).SingleOrDefault();
				
#pragma warning restore S3876 // Do not change this
			}
		}
		
		public void SaveList(IEnumerable<Plan> plans)
        {
            using (_db.Lock())
            {
                // Deleting first means plans missing from the new list are removed; an empty list
                // clears the table.
                _db.DeleteAll<Plan>();
                _db.InsertAll(plans);
            }
        }

    }
}
