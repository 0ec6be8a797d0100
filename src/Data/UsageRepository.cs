/*
 * SQLite access for hourly, daily and monthly usage rows, filtered by ConsumerNumber and
 * AggregateDate. Each query takes the shared connection lock. The table name is the row type's
 * class name, so each type must map to a table of that name. Date bounds are passed as text from
 * DateUtil.ToSqlDate, and upper bounds get a T23:59:59 suffix. Read methods log failures at Fatal
 * and return null or a sentinel date; CreateTable, DropTable and SaveList let errors propagate.
 */
using BralaVik.Data.Models;
using BralaVik.Helpers;
using SQLite;
using System;
using System.Collections.Generic;

namespace BralaVik.Data
{
    public class UsageRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public UsageRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        /// <summary>
        /// Creates the three usage tables in one lock hold; DropTable removes the same three.
        /// </summary>
        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<UsageHourly>();
                _db.CreateTable<UsageDaily>();
                _db.CreateTable<UsageMonthly>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<UsageHourly>();
                _db.DropTable<UsageDaily>();
                _db.DropTable<UsageMonthly>();
            }
        }

        /// <summary>
        /// Selects one day's rows by comparing AggregateDate with text bounds from midnight to
        /// 23:59:59 of that date. This matches only when stored dates compare as text in that
        /// T-separated form, and rows stamped after 23:59:59 are left out.
        /// </summary>
        public List<UsageHourly> GetUsageHourlyForDateByConsumer(DateTime date, string consumerNumber)
        {
            try
            {
                var dateStart = DateUtil.ToSqlDate(date) + "T00:00:00";
                var dateEnd = DateUtil.ToSqlDate(date) + "T23:59:59";
                using (_db.Lock())
                {
                    return _db.Query<UsageHourly>("SELECT * FROM [" + typeof(UsageHourly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, dateStart, dateEnd);
                }
            }
            catch (Exception e)
            {
                // A null result, not an empty list, marks a failed query, so callers must check
                // for it before iterating.
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Applies the same one-day window to UsageDaily rows.
        /// </summary>
        public List<UsageDaily> GetUsageDailyForDateByConsumer(DateTime date, string consumerNumber)
        {
            try
            {
                var dateStart = DateUtil.ToSqlDate(date) + "T00:00:00";
                var dateEnd = DateUtil.ToSqlDate(date) + "T23:59:59";
                using (_db.Lock())
                {
                    return _db.Query<UsageDaily>("SELECT * FROM [" + typeof(UsageDaily).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, dateStart, dateEnd);
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Applies the one-day window to monthly rows too, so only a monthly row stamped on the
        /// given day is returned.
        /// </summary>
        public List<UsageMonthly> GetUsageMonthlyForDateByConsumer(DateTime date, string consumerNumber)
        {
            try
            {
                var dateStart = DateUtil.ToSqlDate(date) + "T00:00:00";
                var dateEnd = DateUtil.ToSqlDate(date) + "T23:59:59";
                using (_db.Lock())
                {
                    return _db.Query<UsageMonthly>("SELECT * FROM [" + typeof(UsageMonthly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, dateStart, dateEnd);
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// The start bound is a bare date and the end bound covers the whole end day when stored
        /// dates use the T-separated format.
        /// </summary>
        public List<UsageHourly> GetUsageHourlyForDateRange(DateTime startDate, DateTime endDate, string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.Query<UsageHourly>("SELECT * FROM [" + typeof(UsageHourly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, DateUtil.ToSqlDate(startDate), DateUtil.ToSqlDate(endDate) + "T23:59:59");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns monthly rows whose AggregateDate falls between the start date and the end of the
        /// end day.
        /// </summary>
        public List<UsageMonthly> GetUsageMonthlyForDateRange(DateTime startDate, DateTime endDate, string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.Query<UsageMonthly>("SELECT * FROM [" + typeof(UsageMonthly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, DateUtil.ToSqlDate(startDate), DateUtil.ToSqlDate(endDate) + "T23:59:59");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Issues the same query as GetUsageHourlyForDateRange.
        /// </summary>
        public List<UsageHourly> GetUsageHourlyForDateRangeByConsumer(DateTime startDate, DateTime endDate, string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.Query<UsageHourly>("SELECT * FROM [" + typeof(UsageHourly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, DateUtil.ToSqlDate(startDate), DateUtil.ToSqlDate(endDate) + "T23:59:59");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Returns daily rows over the inclusive day range; UsageDataCenter sums these across a
        /// billing cycle.
        /// </summary>
        public List<UsageDaily> GetUsageDailyForDateRangeByConsumer(DateTime startDate, DateTime endDate, string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.Query<UsageDaily>("SELECT * FROM [" + typeof(UsageDaily).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, DateUtil.ToSqlDate(startDate), DateUtil.ToSqlDate(endDate) + "T23:59:59");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Issues the same query as GetUsageMonthlyForDateRange.
        /// </summary>
        public List<UsageMonthly> GetUsageMonthlyForDateRangeByConsumer(DateTime startDate, DateTime endDate, string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.Query<UsageMonthly>("SELECT * FROM [" + typeof(UsageMonthly).Name + "] WHERE ConsumerNumber = ? AND AggregateDate BETWEEN ? AND ?", consumerNumber, DateUtil.ToSqlDate(startDate), DateUtil.ToSqlDate(endDate) + "T23:59:59");
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, e.Message, e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Replaces all rows of T's table for one consumer: the delete and the transactional insert
        /// run under one lock hold, so callers using this lock see the old set or the new one. An
        /// empty list just clears that consumer's rows. T must be a mapped usage type with a
        /// ConsumerNumber column.
        /// </summary>
        public void SaveList<T>(List<T> usageList, string consumerNumber)
        {
            using (_db.Lock())
            {
                _db.Execute("DELETE FROM [" + typeof(T).Name + "] WHERE ConsumerNumber = ?", consumerNumber);
                _db.InsertAll(usageList, true);
            }
        }

        /// <summary>
        /// Reads MIN(AggregateDate) as text and parses it with Convert.ToDateTime in the current
        /// culture. A query or parse failure gives DateTime.MaxValue, which sorts after every real
        /// date.
        /// </summary>
        public DateTime GetEarliestUsageDateForConsumer<T>(string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    var earliestDate = _db.ExecuteScalar<string>("SELECT MIN(AggregateDate) FROM [" + typeof(T).Name + "] WHERE ConsumerNumber = ? ", consumerNumber);
                    return Convert.ToDateTime(earliestDate);
                }
            }
            catch
            {
                return DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Reads MAX(AggregateDate) directly as a DateTime. A failure gives DateTime.MinValue, the
        /// value UsageDataCenter also returns when there is no property to look up.
        /// </summary>
        public DateTime GetLatestUsageDateForConsumer<T>(string consumerNumber)
        {
            try
            {
                using (_db.Lock())
                {
                    return _db.ExecuteScalar<DateTime>("SELECT MAX(AggregateDate) FROM [" + typeof(T).Name + "] WHERE ConsumerNumber = ? ", consumerNumber);
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }


    }
}
