/*
 * Caches appliances and their categories in two SQLite tables that are created, dropped and
 * replaced together under one lock. Each table is read back sorted by its Order column, returned
 * as stored with no decryption.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    [ExcludeFromCodeCoverage]
    public class ApplianceRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public ApplianceRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) 
            {
                _db.CreateTable<Appliance>();
                _db.CreateTable<ApplianceCategory>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock()) 
            {
                _db.DropTable<Appliance>();
                _db.DropTable<ApplianceCategory>();
            }
        }

        public IEnumerable<Appliance> GetAppliances()
        {
            // CAST makes the sort numeric. Order values "2" and "10" come back as 2 then 10, where
            // text order would put "10" first.
            using (_db.Lock()) return _db.Query<Appliance>("SELECT * FROM [" + typeof (Appliance).Name + "] Order By CAST([Order] as int)");
        }

        public IEnumerable<ApplianceCategory> GetAppliancesCategories()
        {
            using (_db.Lock()) return _db.Query<ApplianceCategory>("SELECT * FROM [" + typeof(ApplianceCategory).Name + "] Order By CAST([Order] as int)");
        }

        /// <summary>
        /// Both tables are emptied before either is refilled, and each InsertAll runs in its own
        /// transaction.
        /// </summary>
        public void SaveAppliances(IEnumerable<Appliance> appliances, IEnumerable<ApplianceCategory> applianceCategories)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<Appliance>();
                _db.DeleteAll<ApplianceCategory>();
                _db.InsertAll(appliances, true);
                _db.InsertAll(applianceCategories, true);
            }
        }
    }
}
