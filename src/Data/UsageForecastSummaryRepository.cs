/*
 * Stores UsageForecast rows in SQLite per account number: GetList reads every forecast for one
 * account and SaveList replaces them. Every method holds the connection lock for its whole body.
 * Callers using the same lock therefore never see a replace that is half done.
 */
using BralaVik.Data.Models;
using BralaVik.Helpers;
using SQLite;
using System.Collections.Generic;

namespace BralaVik.Data
{
    public class UsageForecastSummaryRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public UsageForecastSummaryRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<UsageForecast>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<UsageForecast>();
            }
        }

        public IEnumerable<UsageForecast> GetList(string accountNumber)
        {
            IEnumerable<UsageForecast> usageForecasts;
            using (_db.Lock())
            {
                var qry = "SELECT * FROM [" + typeof(UsageForecast).Name + "] WHERE [AccountNumber] = ? ";
                usageForecasts = _db.Query<UsageForecast>(qry, accountNumber);
            }

            return usageForecasts;
        }

        /// <summary>
        /// Deletes all stored forecasts for the account of the first item, then inserts the whole
        /// list in one transaction. Items are taken to share that account. A null or empty list
        /// changes nothing.
        /// </summary>
        public void SaveList(List<UsageForecast> forecasts)
        {
            if (forecasts != null && forecasts.Count > 0)
            {
                var accountNo = forecasts[0].AccountNumber;
                using (_db.Lock())
                {
                    var qry = "DELETE  FROM [" + typeof(UsageForecast).Name + "] WHERE [AccountNumber] = ? ";
                    _db.Query<UsageForecast>(qry, accountNo);

                    _db.InsertAll(forecasts, true);
                }
            }
        }
    }
}
