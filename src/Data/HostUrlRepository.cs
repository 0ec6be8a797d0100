/*
 * Caches host URLs in SQLite behind the shared connection lock. Save chooses between insert and
 * update by first reading the row with the same Id through GetById. SaveList instead clears the
 * table and inserts the given list. Get and GetList return all rows unfiltered.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;
using SQLite;
using System.Linq;

namespace BralaVik.Data
{
    public class HostUrlRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public HostUrlRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<HostUrl>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<HostUrl>();
            }
        }

        public IEnumerable<HostUrl> Get()
        {
            using (_db.Lock())
            {
                // Query builds a full list before it returns, so the rows are read while the lock
                // is still held.
                var savedHostApi = _db.Query<HostUrl>
                    ("SELECT * FROM [HostUrl]");

                return savedHostApi;
            }
        }

        public HostUrl GetById(string hostUrlId)
        {
            using (_db.Lock())
            {
                // SingleOrDefault yields null for an unknown Id and throws if the query returns
                // more than one row.
                return (from l in _db.Query<HostUrl>("SELECT * FROM [HostUrl] WHERE [Id] = ?", hostUrlId)
                         select l).SingleOrDefault();
            }
        }

        public IEnumerable<HostUrl> GetList()
        {
            using (_db.Lock())
            {
                return _db.Query<HostUrl>("SELECT * FROM [" + typeof(HostUrl).Name + "]");
            }
        }

        public void Save(HostUrl hostUrl)
        {
            var existinghostUrl = GetById(hostUrl.Id);
            using (_db.Lock())
            {
                // A null result means no row with this Id exists, so the object is inserted as
                // new.
                if (existinghostUrl == null)
                {
                    _db.Insert(hostUrl);
                }
                else
                {
                    _db.Update(hostUrl);
                }
            }
        }

        public void SaveList(IEnumerable<HostUrl> hostUrls)
        {
            using (_db.Lock())
            {
                _db.DeleteAll<HostUrl>();
                _db.InsertAll(hostUrls);
            }
        }
    }
}
