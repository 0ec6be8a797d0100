/*
 * Stores energy tips in a SQLite table through a shared, locked connection. CreateTable and
 * DropTable manage the schema, SaveList replaces the whole set, and GetList reads it back sorted.
 * Each operation holds the connection lock while it runs.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    public class EnergyTipRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public EnergyTipRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<EnergyTip>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<EnergyTip>();
            }
        }

        public IEnumerable<EnergyTip> GetList()
        {
            using (_db.Lock())
            {
                // The cast sorts numerically, so Order values stored as text such as "2" and "10"
                // come out 2 then 10, not in text order.
                return _db.Query<EnergyTip>("SELECT * FROM [" + typeof(EnergyTip).Name + "] Order By CAST([Order] as int)");
            }
        }

        public void SaveList(IEnumerable<EnergyTip> tips)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<EnergyTip>();
                _db.InsertAll(tips);
            }
        }
    }
}
