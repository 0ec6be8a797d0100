/*
 * Static helpers that turn the session's primary property into usage, buyback and cost totals and
 * into rounded "N units" strings. Each call reads SessionInfo and fetches rows through
 * DataRepositoryService, and nothing is cached between calls. A date picker (LastDateUsageMA or
 * LastDateUsageMP) chooses a day, and DailyUsage sums that day's hourly rows. For today,
 * DailyUsage replaces the current hour's row with the dashboard's on-peak figure. Most failures
 * are logged at Debug and come back as 0.0 or DateTime.MinValue.
 */
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Services;
using System;
using System.Linq;
using UsageForecast = BralaVik.Data.Models.UsageForecast;

namespace BralaVik.Data
{
    public class UsageDataCenter
    {
        #region New MilaTro

        /// <summary>
        /// Sums UsageDaily rows across the current billing cycle. The cycle comes from the forecast
        /// of the primary account whose ConsumerNumber matches the primary property. With
        /// exportToGrid it sums Buyback instead of Usage. A missing property, forecast list or
        /// matching forecast gives 0.0.
        /// </summary>
        public static double TotalUnitsInCurrentPeriod(bool exportToGrid = false)
        {
            try
            {
                if (SessionInfo.PrimaryPropertyInfo != null)
                {
                    var totalUnits = 0.0;

                    var forecast = DataRepositoryService.UsageForecastSummaryRepository.GetList(SessionInfo.PrimaryAccountNumber)?.ToList()?.FirstOrDefault(f => 
                        f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);

                    if (forecast != null)
                    {
                        // A missing cycle bound falls back to now, so a forecast with neither date
                        // covers only today's daily rows.
                        var startDate = forecast.CycleStartDate ?? DateTime.Now;
                        var endDate = forecast.CycleEndDate ?? DateTime.Now;
                        var usageDailies = DataRepositoryService.UsageRepository.GetUsageDailyForDateRangeByConsumer(startDate, endDate, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                        // The repository returns null on a query error; iterating that null
                        // throws, and the catch below turns it into 0.0.
                        foreach (var usageDaily in usageDailies)
                        {
                            if (exportToGrid)
                                totalUnits += usageDaily.Buyback ?? 0;
                            else
                                totalUnits += usageDaily.Usage ?? 0;
                        }
                    }

                    return totalUnits;
                }

                return 0.0;
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, e.Message, e.StackTrace);
                return 0.0;
            }
        }

        public static string TotalUnitsInCurrentPeriodDisplay()
        {
            var totalUnits = TotalUnitsInCurrentPeriod();
            return DisplayNoDecimalStringPlurals("unit", totalUnits);
        }

        /// <summary>
        /// Queries db, get all data sets for a day and sum them.
        /// </summary>
        /// <param name="selectedDate">Validated date</param>
        public static double DailyUsage(DateTime selectedDate, bool exportToGrid = false, bool getCost = false)
        {
            var usage = 0.0;
            try
            {
                // Without both a primary property and a signed-in user, the method returns 0.0
                // without querying.
                if (SessionInfo.PrimaryPropertyInfo != null && SessionInfo.UserInfo != null)
                {
                    var consumerNumber = SessionInfo.PrimaryPropertyInfo.ConsumerNumber;

                    // These are the hourly rows of the whole selected day. A null list, which the
                    // repository returns on error, leaves the total at 0.0.
                    var usageHourlies = DataRepositoryService.UsageRepository.GetUsageHourlyForDateByConsumer(selectedDate, consumerNumber);
                    var milaTroDashboard = DataRepositoryService.MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryAccountNumber, consumerNumber);
                    if (usageHourlies != null)
                    {
                        foreach (var usageHourly in usageHourlies)
                        {
                            var subUsage = 0.0;

                            if (milaTroDashboard != null)
                            {
                                // For today's plain usage total, the row for the current clock
                                // hour is skipped because the dashboard's on-peak units are added
                                // in its place below. Example: at 14:20 today, the 14:00 row is
                                // dropped and OnPeak UnitsUsed is added instead. Buyback and cost
                                // totals keep every row.
                                if (selectedDate.Date == DateTime.Now.Date)
                                {
                                    if (DateTime.Now.Hour == usageHourly.AggregateDate.Hour && !exportToGrid && !getCost)
                                        continue;
                                }
                            }

                            // Only one column is summed per call. Buyback wins over Cost when both
                            // flags are set, and a null value counts as zero.
                            if (exportToGrid)
                                subUsage = usageHourly.Buyback ?? 0.0;
                            else if (getCost)
                                subUsage = usageHourly.Cost ?? 0.0;
                            else
                                subUsage = usageHourly.Usage ?? 0.0;

                            usage += subUsage;
                        }

                        // The on-peak units are added only for today's usage, not for cost.
                        if (milaTroDashboard != null)
                        {
                            if (!exportToGrid && !getCost && selectedDate.Date == DateTime.Now.Date)
                            {
                                if (!string.IsNullOrEmpty(milaTroDashboard.OnPeakJson))
                                {
                                    // Stored JSON text of null, in any letter case, is skipped
                                    // because it would deserialize to a null object and reading
                                    // UnitsUsed would throw.
                                    if (milaTroDashboard.OnPeakJson.ToLower() != "null")
                                    {
                                        var onPeak = JsonConvert.DeserializeObject<MilaTroDashboardOnPeak>(milaTroDashboard.OnPeakJson);
                                        usage += onPeak.UnitsUsed ?? 0.0;
                                    }
                                }
                            }
                        }
                    }
                }

                return usage;
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, e.Message, e.StackTrace);
                return 0.0;
            }
        }

        public static string PeriodBuyBackDisplay()
        {
            var buyback = TotalUnitsInCurrentPeriod(true);
            return DisplayNoDecimalStringPlurals("unit", buyback);
        }

        public static string LastDailyBuyBackDisplay(double units)
        {
            return DisplayNoDecimalStringPlurals("unit", units);
        }

        /// <summary>
        /// Returns usage or buyback for the day chosen by LastDateUsageMA, which is never a partial
        /// today unless rows are dated after today.
        /// </summary>
        public static double LastDailyUsageMA(bool exportToGrid = false)
        {
            var lastUsageDate = LastDateUsageMA();
            return DailyUsage(lastUsageDate, exportToGrid);
        }

        /// <summary>
        /// Returns the summed hourly Cost for the same day; the current-hour skip never applies to
        /// cost.
        /// </summary>
        public static double LastDailyCost()
        {
            var lastUsageDate = LastDateUsageMA();
            return DailyUsage(lastUsageDate, false, true);
        }

        public static string LastDailyUsageMADisplay()
        {
            var usage = LastDailyUsageMA();
            return DisplayNoDecimalStringPlurals("unit", usage);
        }

        /// <summary>
        /// Returns the day of the newest hourly row, which can be today, in which case the current
        /// hour comes from the dashboard.
        /// </summary>
        public static double LastDailyUsageMP()
        {
            var lastUsageDate = LastDateUsageMP();
            return DailyUsage(lastUsageDate, false);
        }

        public static string LastDailyUsageMPDisplay()
        {
            var usage = LastDailyUsageMP();
            return DisplayNoDecimalStringPlurals("unit", usage);
        }

        /// <summary>
        /// Takes the newest hourly AggregateDate for the primary property and moves it back one day
        /// when it falls today or later. Example: a newest row today at 09:00 gives yesterday at
        /// 09:00, while a newest row two days ago is returned unchanged. No primary property or an
        /// error gives DateTime.MinValue.
        /// </summary>
        public static DateTime LastDateUsageMA()
        {
            try
            {
                if (SessionInfo.PrimaryPropertyInfo != null)
                {
                    var lastUsageHourlyDate = DataRepositoryService.UsageRepository
                        .GetLatestUsageDateForConsumer<UsageHourly>(SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                    var latestDate = lastUsageHourlyDate;

                    //Exclude hour data for today.
                    if (latestDate.Date >= DateTime.Today.Date)
                        latestDate = lastUsageHourlyDate.AddDays(-1);

                    return latestDate;
                }

                return DateTime.MinValue;
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, e.Message, e.StackTrace);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Does the same lookup as LastDateUsageMA but without the step back, so the result can be
        /// the current, partial day.
        /// </summary>
        public static DateTime LastDateUsageMP()
        {
            if (SessionInfo.PrimaryPropertyInfo != null)
            {
                var lastDateUsageMPHourly = DataRepositoryService.UsageRepository
                    .GetLatestUsageDateForConsumer<UsageHourly>(SessionInfo.PrimaryPropertyInfo.ConsumerNumber);

                return lastDateUsageMPHourly;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Reads UnitsUsed from the dashboard's on-peak JSON for the primary property; this is the
        /// figure DailyUsage puts in place of today's current hour. A missing row, empty or null
        /// JSON, or any error gives 0.0.
        /// </summary>
        public static double LastHourlyUsage()
        {
            try
            {
                var usage = 0.0;

                if (SessionInfo.PrimaryPropertyInfo != null)
                {
                    var milaTroDashboard = DataRepositoryService.MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryPropertyInfo.AccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                    if (milaTroDashboard != null)
                    {
                        if (!string.IsNullOrEmpty(milaTroDashboard.OnPeakJson))
                        {
                            if (milaTroDashboard.OnPeakJson.ToLower() != "null")
                            {
                                var onPeak = JsonConvert.DeserializeObject<MilaTroDashboardOnPeak>(milaTroDashboard.OnPeakJson);
                                usage = onPeak.UnitsUsed ?? 0.0;
                            }
                        }
                    }
                }

                return usage;
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, e.Message, e.StackTrace);
                return 0.0;
            }
        }

        public static string CurrentHourUsageDisplay()
        {
            var usage = LastHourlyUsage();
            return DisplayNoDecimalStringPlurals("unit", usage);
        }

        /// <summary>
        /// Rounds with Math.Round's default to-even rule and adds "s" unless the rounded value is 1
        /// or -1. Examples: 0.4 gives "0 units", 1.2 gives "1 unit", 2.5 gives "2 units" and 3.5
        /// gives "4 units".
        /// </summary>
        private static string DisplayNoDecimalStringPlurals(string singularString, double units)
        {
            var roundedUnits = Math.Round(units, 0);

            var unitText = Math.Abs(roundedUnits) != 1 ? singularString + "s" : singularString;

            return String.Format("{0} {1}", roundedUnits, unitText);
        }


        /// <summary>
        /// The cost date follows the same rule as the usage date, stepping back from today.
        /// </summary>
        internal static DateTime LastDateCost()
        {
            return LastDateUsageMA();
        }

        #endregion
    }
}
