/*
 * Caches outages, outage tips and tip categories in three SQLite tables on the shared locked
 * connection. Each Save method replaces its whole table by deleting every row and inserting the
 * given list, so callers must pass the complete set. Tip and category reads filter by a key and
 * sort by the Order column cast to an integer. Outages can be read in full or by OutageId.
 */
using System.Collections.Generic;
using System.Linq;
using BralaVik.Data.Models;

namespace BralaVik.Data
{
    public class OutagesRepository
    {
        readonly SQLite.SQLiteConnectionWithLock _db;

        public OutagesRepository(SQLite.SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<OutageTip>();
                _db.CreateTable<OutageTipCategory>();
                _db.CreateTable<Outage>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<OutageTip>();
                _db.DropTable<OutageTipCategory>();
                _db.DropTable<Outage>();
            }
        }

        public IEnumerable<OutageTip> GetTipsList(string category)
        {
            using (_db.Lock())
            {
                // Casting Order to int sorts numerically, so "10" comes after "2" rather than
                // before it as a text sort would place it.
                return _db.Query<OutageTip>("SELECT * FROM [" + typeof(OutageTip).Name + "] WHERE OutageTipCategoryId = ? Order By CAST([Order] as int)", category);
            }
        }

        public IEnumerable<OutageTipCategory> GetTipsCategoryList(string mainCategoryKey)
        {
            using (_db.Lock())
            {
                return _db.Query<OutageTipCategory>("SELECT * FROM [" + typeof(OutageTipCategory).Name + "] WHERE MainCategoryKey = ? Order By CAST([Order] as int)", mainCategoryKey);
            }
        }

		/// <summary>
		/// Same ordering as the filtered overload, but over every category whatever its main
		/// category key.
		/// </summary>
		public IEnumerable<OutageTipCategory> GetTipsCategoryList()
		{
			using (_db.Lock())
			{
				return _db.Query<OutageTipCategory>("SELECT * FROM [" + typeof(OutageTipCategory).Name + "] Order By CAST([Order] as int)");
			}
		}

		public void SaveTipsList(IEnumerable<OutageTip> tips)
        {
            using (_db.Lock())
            {
                // Delete and insert run under one lock, so no other locked reader sees the table
                // between the two steps; an empty list leaves the table empty.
                _db.DeleteAll<OutageTip>();
                _db.InsertAll(tips);
            }
        }

        public void SaveTipsCategoryList(IEnumerable<OutageTipCategory> category)
        {
            using (_db.Lock())
            {
                // Same replace-all step as SaveTipsList, applied to the category table.
                _db.DeleteAll<OutageTipCategory>();
                _db.InsertAll(category);
            }
        }

        public void SaveOutageList(IEnumerable<Outage> outages)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<Outage>();
                _db.InsertAll(outages);
            }
        }

        public IEnumerable<Outage> GetOutageList()
        {
            using (_db.Lock())
            {
				return _db.Query<Outage>("SELECT * FROM [" + typeof(Outage).Name + "]");
            }
        }

		/// <summary>
		/// Returns the first outage with the given id, or null when none matches.
		/// </summary>
		public Outage GetOutageList(int outageId)
		{
			using (_db.Lock())
			{
				return _db.Query<Outage>("SELECT * FROM [" + typeof(Outage).Name + "] WHERE OutageId = ?", outageId).FirstOrDefault();
			}
		}
	}
}
