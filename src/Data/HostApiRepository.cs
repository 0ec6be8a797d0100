/*
 * Caches host API entries in SQLite, guarding each access with the connection's lock. Save
 * identifies an entry by its Name: it looks the entry up through GetById, then inserts or updates
 * it. SaveList instead swaps out the whole table. Get and GetList run the same unfiltered query.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;
using System.Linq;

namespace BralaVik.Data
{
    public class HostApiRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public HostApiRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<HostApi>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<HostApi>();
            }
        }

        public IEnumerable<HostApi> Get()
        {
            using (_db.Lock())
            {
                return _db.Query<HostApi>("SELECT * FROM [HostApi]");
            }
        }

        public HostApi GetById(string hostApiId)
        {
            HostApi hostapi;
            using (_db.Lock())
            {
                // The query matches on the Name column. SingleOrDefault returns null when nothing
                // matches and throws if two rows share the name.
                hostapi = _db.Query<HostApi>("SELECT * FROM [" + typeof(HostApi).Name + "] WHERE Name = ?",
                    hostApiId).SingleOrDefault();
            }
            return hostapi;
        }

        public void Save(HostApi hostApi)
        {
            // The lookup takes and releases the lock on its own before the write below takes it
            // again.
            var existingHostApi = GetById(hostApi.Name);
            using (_db.Lock())
            {
                if (existingHostApi == null)
                {
                    _db.Insert(hostApi);
                }
                else
                {
                    // Update finds the row by the model's primary key, not by Name.
                    _db.Update(hostApi);
                }
            }
        }

        public IEnumerable<HostApi> GetList()
        {
            using (_db.Lock())
            {
                return _db.Query<HostApi>("SELECT * FROM [" + typeof(HostApi).Name + "]");
            }
        }

        public void SaveList(IEnumerable<HostApi> hostApis)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<HostApi>();
                _db.InsertAll(hostApis);
            }
        }
    }
}
