/*
 * Records when each kind of data was last synced, keyed by data type, user name and reference
 * number, and answers whether a new sync is due. UpdateSchedule writes the timestamp that
 * CheckForUpdate, LastTimeSynced and CheckIfAvailable read; it inserts a row for a new key and
 * updates the row otherwise. The optional key parts default to empty strings, so a call without
 * them matches only rows saved without them.
 */
using System;
using System.Linq;
using BralaVik.Data.Models;
using SQLite;

namespace BralaVik.Data
{
    public class DataSyncScheduleRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public DataSyncScheduleRepository (SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock()) _db.CreateTable<DataSyncSchedule>();
        }

        public void DropTable()
        {
            using (_db.Lock()) _db.DropTable<DataSyncSchedule>();
        }

        /// <summary>
        /// A sync is due when no row exists for the key, or when strictly more than retryTime has
        /// passed since LastTimeSynced, measured in local time. Example: a last sync at 10:00 with
        /// a retryTime of 15 minutes gives false at 10:10 and true at 10:16.
        /// </summary>
        public bool CheckForUpdate (string dataType, TimeSpan retryTime, string userName = "", string referenceNumber = "")
        {
            using (_db.Lock())
            {
                var updateNow = false;

                // SingleOrDefault throws if the key has more than one row. UpdateSchedule's
                // insert-or-update keeps one row per key as long as every write goes through it.
                var schedule = _db.CreateCommand("SELECT * FROM [" + typeof(DataSyncSchedule).Name + "] WHERE DataType = ? AND UserName = ? AND ReferenceNumber = ?",
                    dataType, userName, 
                    referenceNumber).ExecuteQuery<DataSyncSchedule>().SingleOrDefault();

                if (schedule != null)
                {
                    var timeElapsed = DateTime.Now.Subtract(schedule.LastTimeSynced);
                    if (timeElapsed.TotalMilliseconds > retryTime.TotalMilliseconds)
                        updateNow = true;
                }
                else
                {
                    updateNow = true;
                }

                return updateNow;
            }
        }

        /// <summary>
        /// Returns DateTime.MinValue when no row exists for the key.
        /// </summary>
        public DateTime LastTimeSynced(string dataType, string userName = "", string referenceNumber = "")
        {
            using (_db.Lock())
            {
                var lastTimeSynced = DateTime.MinValue;

                var schedule = _db.CreateCommand("SELECT * FROM [" + typeof(DataSyncSchedule).Name + "] WHERE DataType = ? AND UserName = ? AND ReferenceNumber = ?",
                    dataType, userName,
                    referenceNumber).ExecuteQuery<DataSyncSchedule>().SingleOrDefault();

                if (schedule != null)
                {
                    lastTimeSynced = schedule.LastTimeSynced;
                }

                return lastTimeSynced;
            }
        }

        /// <summary>
        /// True exactly when a schedule row exists for the key, whatever its age.
        /// </summary>
        public bool CheckIfAvailable(string dataType, string userName = "", string referenceNumber = "")
        {
            using (_db.Lock())
            {
                var isAvailable = false;

                var schedule = _db.CreateCommand("SELECT * FROM [" + typeof(DataSyncSchedule).Name + "] WHERE DataType = ? AND UserName = ? AND ReferenceNumber = ?",
                    dataType, userName, referenceNumber).ExecuteQuery<DataSyncSchedule>().SingleOrDefault();

                if (schedule != null)
                {
                    isAvailable = true;
                }
                else
                {
                    isAvailable = false;
                }

                return isAvailable;
            }
        }
        public void UpdateSchedule(string dataType, string userName = "", string referenceNumber = "")
        {
            using (_db.Lock()) 
            {
                var schedule = _db.CreateCommand("SELECT * FROM [" + typeof(DataSyncSchedule).Name + "] WHERE DataType = ? AND UserName = ? AND ReferenceNumber = ?",
                    dataType, userName, referenceNumber).ExecuteQuery<DataSyncSchedule>().SingleOrDefault();

                // A first sync for the key inserts a new row stamped with the current time and
                // returns. Later calls update that row's timestamp.
                if (schedule == null) 
                {
                    schedule = new DataSyncSchedule()
                    {
                        ReferenceNumber = referenceNumber,
                        DataType = dataType,
                        UserName = userName,
                        LastTimeSynced = DateTime.Now
                    };
                    _db.Insert(schedule);
                    return;
                }

                schedule.LastTimeSynced = DateTime.Now;
                _db.Update(schedule);
            }
        }
    }
}
