/*
 * Builds ObservableCollection<PowerUsageChart> series for usage charts from readings fetched
 * through DataRepositoryService, mostly for the primary property held in SessionInfo. GetUsage
 * picks a date range and a bucket count for each ChartPeriod through UnitsInPeriod. It then adds
 * one point per bucket and walks the fetched readings, filling the matching points and summing
 * totals and maxima. The fetched readings are stored in the static _usageCacheList, which
 * GetRenewables reads instead of querying. GetRenewables therefore shows buyback from whatever
 * range GetUsage last loaded. The two peak-hour methods build 24 hourly points that either mark
 * usage above an allowance or draw a flat band across the property's peak window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Services;

namespace BralaVik.Data
{
    /// <summary>
    /// All chart builders are static and share one reading cache, so every caller sees the list
    /// left by the most recent GetUsage call.
    /// </summary>
    public class UsageChartData
    {
        #region Enums

        /// <summary>
        /// Names are read by position with Enum.GetName, and index 0 labels the Monday that the
        /// week charts start on, so the members must stay in Mon to Sun order. Inside this class
        /// the nested type hides System.DayOfWeek, but currentDate.DayOfWeek still returns the
        /// System type, whose Sunday is 0.
        /// </summary>
        public enum DayOfWeek
        {
            Mon,
            Tue,
            Wed,
            Thu,
            Fri,
            Sat,
            Sun,
        }

        /// <summary>
        /// Read by position for the year charts: index n labels startDate.AddMonths(n) counted from
        /// 1 January, so Jan must stay first and the order must not change.
        /// </summary>
        public enum MonthOfYear
        {
            Jan,
            Feb,
            Mar,
            Apr,
            May,
            Jun,
            Jul,
            Aug,
            Sep,
            Oct,
            Nov,
            Dec,
        }

        /// <summary>
        /// Chooses the range and the bucket size in GetUsage, GetRenewables and UnitsInPeriod:
        /// hours for Day, days for Week, Month and Bill, and months for Year.
        /// </summary>
        public enum ChartPeriod
        {
            Year,
            Bill,
            Month,
            Week,
            Day,
        }

        public enum ChartUnitCostSelector
        {
            Cost,
            Usage
        }

        #endregion

        //To use for Day-To-Hour calculations
        private static List<UsageData> _usageCacheList;

        #region Peak Hourly Exceed

        /// <summary>
        /// Based on the current PropertyInfo, get the peak hour and select the usage values above the allowance.
        /// Add a Generic Collection Object of the Y values.
        /// </summary>
        /// <param name="allowance"></param>
        public static ObservableCollection<PowerUsageChart> GetPeakHourlyExceed(double allowance)
        {
            // Returns 24 hourly points whose value stays 0 unless the hour is inside the peak
            // window and its usage is above allowance. If either the readings or the dashboard
            // record is missing, the list comes back empty. Example: with a window of 14 to 20 and
            // an allowance of 1.5, a reading of 2.1 at hour 15 is shown as 2.1. A reading of 1.2
            // at hour 15, or any reading at hour 21, is shown as 0.
            var usageHoursList = new ObservableCollection<PowerUsageChart>();
            // Day always gives 24, so the loop covers hours 0 to 23.
            var period = UnitsInPeriod(ChartPeriod.Day, DateTime.Today);

            var data = DataRepositoryService.UsageRepository.GetUsageHourlyForDateByConsumer(DateTime.Today, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
            // The readings are for today only; the dashboard record is used only for the value of
            // the hour now in progress.
            var dashboard = DataRepositoryService.MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryAccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
            
            if (data != null && dashboard != null)
            {
                //add only the value that appear in the period, add a default usage zero
                for (var unitIndex = 0; unitIndex < period; unitIndex++)
                {
                    double value = 0;

                    var newChartPoint = new PowerUsageChart
                    {
                        XAxisValue = UsageHoursConversion.Convert24HourToAmPm(unitIndex),
                        UsageValue = 0
                    };
                    // The point is added before its value is known, and the caller sees the
                    // UsageValue set later on this same object.
                    usageHoursList.Add(newChartPoint);

                    // Hours with no stored reading keep the value 0
                    // and so never exceed the allowance.
                    var reading = data.Cast<UsageData>().FirstOrDefault(d => d.AggregateDate.Hour == unitIndex);
                    if (reading != null)
                    {
                        // A reading whose Usage is null counts as 0.
                        value = reading.Usage.GetValueOrDefault();
                    }

                    //Check if part of On Peak Dashboard data
                    if (DateTime.Now.Hour == unitIndex &&
                        !string.IsNullOrEmpty(dashboard.OnPeakJson) &&
                        dashboard.OnPeakJson.ToLower() != "null")
                    {
                        // Reached only for the current hour, and only when OnPeakJson holds
                        // something other than an empty string or the JSON literal null, which
                        // would deserialize to a null object. The on-peak units then replace the
                        // stored hourly reading.
                        var onPeak = JsonConvert.DeserializeObject<MilaTroDashboardOnPeak>(dashboard.OnPeakJson);
                        // A null UnitsUsed becomes 0.
                        value = onPeak.UnitsUsed.GetValueOrDefault();
                    }

                    //check if in the peak period
                    if (unitIndex >= SessionInfo.PrimaryPropertyInfo.PeakHourStart && unitIndex < SessionInfo.PrimaryPropertyInfo.PeakHourEnd)
                    {
                        // The window is half-open: PeakHourStart is included and PeakHourEnd is
                        // not, so 14 to 20 covers hours 14 through 19. A value exactly equal to
                        // the allowance is not shown.
                        if (value > allowance)
                        {
                            newChartPoint.UsageValue = value;
                        }
                    }
                }
            }

            return usageHoursList;
        }

        /// <summary>
        /// Based on the current PropertyInfo, get the peak hour and set the max usage values.
        /// Add a Generic Collection Object of the Y values.
        /// </summary>
        /// <param name="maxHourUsage"></param>
        public static ObservableCollection<PowerUsageChart> GetMilaTroPeakHourlyBackground(double maxHourUsage)
        {
            // Produces a flat band: maxHourUsage for each hour inside the half-open peak window
            // and 0 for every other hour. Example: a window of 16 to 20 with 4.2 gives 4.2 at
            // hours 16, 17, 18 and 19.
            var usageHoursList = new ObservableCollection<PowerUsageChart>();
            var period = UnitsInPeriod(ChartPeriod.Day, DateTime.Today);
            int peakHourStart = 0;
            int peakHourEnd = 0;
            // With no primary property both bounds stay 0, so no hour passes the window test and
            // all 24 points are 0.
            if (SessionInfo.PrimaryPropertyInfo != null)
            {
                peakHourStart = SessionInfo.PrimaryPropertyInfo.PeakHourStart;
                peakHourEnd = SessionInfo.PrimaryPropertyInfo.PeakHourEnd;
            }
            //add only the value that appear in the period, add a default usage zero
            for (var unitIndex = 0; unitIndex < period; unitIndex++)
            {
                var chartSfPoint = new PowerUsageChart
                {
                    XAxisValue = UsageHoursConversion.Convert24HourToAmPm(unitIndex),
                    UsageValue = 0.0
                };

                if (unitIndex >= peakHourStart && unitIndex < peakHourEnd)
                {
                    chartSfPoint.UsageValue = maxHourUsage;
                }

                usageHoursList.Add(chartSfPoint);
            }

            return usageHoursList;
        }

        #endregion

        /// <summary>
        /// Returns one point per bucket of the chosen period and fills the out values only from
        /// readings that match a bucket; a reading outside every bucket changes nothing. Each call
        /// replaces _usageCacheList with the readings it fetched, and GetRenewables later reuses
        /// them. lastYear moves the Week, Month and Year ranges back one year and is not read for
        /// Day or Bill.
        /// </summary>
        public static ObservableCollection<PowerUsageChart> GetUsage(DateTime currentDate, string consumerNumber, ChartPeriod period,
            out double maxUsage, out double totalUsage,
            out double maxCost, out double totalCost, bool lastYear = false)
        {
            maxUsage = 0;
            totalUsage = 0;
            maxCost = 0;
            totalCost = 0;

            // Each period branch adds all of its points to this list before filling any of them,
            // so a point exists for every bucket even when it has no reading.
            var usageList = new ObservableCollection<PowerUsageChart>();

            switch (period)
            {
                case ChartPeriod.Day:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        // The hourly readings for currentDate replace the shared cache. The
                        // dashboard lookup uses the session's primary property, not the
                        // consumerNumber passed in.
                        _usageCacheList = DataRepositoryService.UsageRepository.GetUsageHourlyForDateByConsumer(currentDate, consumerNumber).Cast<UsageData>().ToList();
                        var dashboard = DataRepositoryService.MilaTroDashboardRepository.GetByPropertyID(SessionInfo.PrimaryAccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber);

                        //add a point for each hour in the period
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            // Built from the date parts so that any time of day in currentDate is
                            // dropped and AddHours(unitIndex) lands on the hour boundary.
                            var currentDayDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = UsageHoursConversion.Convert24HourToAmPm(unitIndex),
                                XAxisDateTime = currentDayDate.AddHours(unitIndex)
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        for (var unitIndex = 0; unitIndex < _usageCacheList.Count; unitIndex++)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Hour == _usageCacheList[unitIndex].AggregateDate.Hour);

                            // Readings are matched on the hour alone. If two readings share an
                            // hour, the later one sets the point, but both are added to the
                            // totals.
                            if (chartPoint != null)
                            {
                                chartPoint.UsageValue = _usageCacheList[unitIndex].Usage.GetValueOrDefault();
                                chartPoint.CostValue = _usageCacheList[unitIndex].Cost.GetValueOrDefault();

                                //Check if part of On Peak Dashboard data
                                if (dashboard != null &&
                                    currentDate.Date.Equals(DateTime.Today) &&
                                    DateTime.Now.Hour == chartPoint.XAxisDateTime.Hour &&
                                    !string.IsNullOrEmpty(dashboard.OnPeakJson) &&
                                    dashboard.OnPeakJson.ToLower() != "null")
                                {
                                    // Applies only to today's current hour. The dashboard's
                                    // on-peak units replace the stored usage, while CostValue
                                    // keeps the stored cost.
                                    var onPeak = JsonConvert.DeserializeObject<MilaTroDashboardOnPeak>(dashboard.OnPeakJson);
                                    chartPoint.UsageValue = onPeak.UnitsUsed.GetValueOrDefault();
                                }

                                // Totals and maxima read the point after any override, so the
                                // dashboard value is what they count for the current hour. Hours
                                // with no reading never reach this line and add nothing.
                                totalUsage += chartPoint.UsageValue;
                                totalCost += chartPoint.CostValue;

                                maxUsage = Math.Max(chartPoint.UsageValue, maxUsage);
                                maxCost = Math.Max(chartPoint.CostValue, maxCost);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Week:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        // Maps the System day number to 1 for Monday through 7 for Sunday, and
                        // subtracting day - 1 steps back to Monday. Example: a Wednesday (3) moves
                        // back 2 days; a Sunday (7) moves back 6 days.
                        var day = (int)currentDate.DayOfWeek == 0 ? 7 : (int)currentDate.DayOfWeek;
                        var startDate = currentDate.AddDays((day - 1) * -1);

                        DateTime endDate;
                        // For last year the range starts on the same calendar date one year
                        // earlier, which need not be a Monday, and runs seven days from there. The
                        // current week is queried only up to currentDate, so later days of this
                        // week have no readings.
                        if (lastYear)
                        {
                            startDate = startDate.AddYears(-1);
                            endDate = startDate.AddDays(7);
                        }
                        else
                        {
                            endDate = currentDate;
                        }

                        _usageCacheList = DataRepositoryService.UsageRepository.GetUsageDailyForDateRangeByConsumer(startDate, endDate, consumerNumber).Cast<UsageData>().ToList();

                        //add a point for each day in the period, with no value yet
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            // Points start as NaN, so a day with no reading stays NaN rather than
                            // 0. The totals and maxima only read points that were just given a
                            // reading, so NaN never enters them.
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = Enum.GetName(typeof(DayOfWeek), unitIndex),
                                XAxisDateTime = startDate.AddDays(unitIndex),
                                UsageValue = double.NaN,
                                CostValue = double.NaN
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            // Matched on calendar date only, so the time part of startDate and of
                            // the reading does not matter.
                            if (chartPoint != null)
                            {
                                chartPoint.UsageValue = usage.Usage.GetValueOrDefault();
                                chartPoint.CostValue = usage.Cost.GetValueOrDefault();

                                totalUsage += chartPoint.UsageValue;
                                totalCost += chartPoint.CostValue;

                                maxUsage = Math.Max(chartPoint.UsageValue, maxUsage);
                                maxCost = Math.Max(chartPoint.CostValue, maxCost);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Month:
                    {
                        // On the first day of a month the chart shows the previous month instead.
                        // Example: 1 March becomes the last day of February, and the range runs
                        // from 1 February to that day.
                        if (currentDate.Day == 1)
                        {
                            currentDate = currentDate.AddDays(-1.0);
                        }
                        DateTime startDate;
                        DateTime endDate;
                        if (lastYear)
                        {
                            // Covers the whole of the same month one year earlier. The end is its
                            // first day plus its day count, which is the first day of the
                            // following month.
                            startDate = new DateTime(currentDate.Year - 1, currentDate.Month, 1);
                            endDate = startDate.AddDays(DateTime.DaysInMonth(currentDate.Year - 1, currentDate.Month));
                        }
                        else
                        {
                            startDate = new DateTime(currentDate.Year , currentDate.Month, 1);
                            // The current month is queried only up to currentDate, so later days
                            // keep their NaN.
                            endDate = currentDate;
                        }


                        _usageCacheList = DataRepositoryService.UsageRepository.GetUsageDailyForDateRangeByConsumer(startDate, endDate, consumerNumber).Cast<UsageData>().ToList();

                        // The bucket count is taken from currentDate after the first-of-month step
                        // back above, so it follows the month being shown.
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        //add a point for each day in the period, with no value yet
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            var dateTimeValue = startDate.AddDays(unitIndex);
                            // The label is the day of the month alone, for example 07.
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = dateTimeValue.ToString("dd"),
                                XAxisDateTime = dateTimeValue,
                                UsageValue = double.NaN,
                                CostValue = double.NaN
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            if (chartPoint != null)
                            {
                                chartPoint.UsageValue = usage.Usage.GetValueOrDefault();
                                chartPoint.CostValue = usage.Cost.GetValueOrDefault();

                                totalUsage += chartPoint.UsageValue;
                                totalCost += chartPoint.CostValue;

                                maxUsage = Math.Max(chartPoint.UsageValue, maxUsage);
                                maxCost = Math.Max(chartPoint.CostValue, maxCost);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Bill:
                    {
                        // The day count is the length of the primary property's billing cycle,
                        // taken from UnitsInPeriod, and currentDate is used as the cycle's first
                        // day. When no forecast summary matches, the count is 0, the list is empty
                        // and the outs stay 0.
                        var days = UnitsInPeriod(period, currentDate);
                        _usageCacheList = DataRepositoryService.UsageRepository.GetUsageDailyForDateRangeByConsumer(currentDate, currentDate.AddDays(days), consumerNumber).Cast<UsageData>().ToList();

                        //add a point for each day in the period, with no value yet
                        for (var unitIndex = 0; unitIndex < days; unitIndex++)
                        {
                            // The label is day and month, for example 05/03 for 5 March.
                            var dateValue = currentDate.AddDays(unitIndex);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = dateValue.ToString("dd/MM"),
                                XAxisDateTime = dateValue,
                                UsageValue = double.NaN,
                                CostValue = double.NaN
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            if (chartPoint != null)
                            {
                                chartPoint.UsageValue = usage.Usage.GetValueOrDefault();
                                chartPoint.CostValue = usage.Cost.GetValueOrDefault();

                                totalUsage += chartPoint.UsageValue;
                                totalCost += chartPoint.CostValue;

                                maxUsage = Math.Max(chartPoint.UsageValue, maxUsage);
                                maxCost = Math.Max(chartPoint.CostValue, maxCost);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Year:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        // Months run from 1 January of currentDate's year, and index n gets the
                        // first day of month n + 1.
                        var startDate = new DateTime(currentDate.Year, 1, 1);
                        DateTime endDate;
                        if (lastYear)
                        {
                            // In the lastYear branch, the chart starts on 1 January of the year
                            // before.
                            startDate = startDate.AddYears(-1);
                            endDate = new DateTime(currentDate.AddYears(1).Year, 1, 1);
                        }
                        else
                        {
                            endDate = currentDate;
                        }

                        // The query ends on 1 January of the year after currentDate's year,
                        // whatever lastYear is.
                        endDate = new DateTime(currentDate.AddYears(1).Year, 1, 1);

                        _usageCacheList = DataRepositoryService.UsageRepository.GetUsageMonthlyForDateRangeByConsumer(startDate, endDate, consumerNumber).Cast<UsageData>().ToList();

                        //add only the value that appear in the period, add a default usage zero
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            var monthValue = startDate.AddMonths(unitIndex);
                            // Year points start at 0 rather than NaN, so a month with no reading
                            // plots as zero.
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = Enum.GetName(typeof(MonthOfYear), unitIndex),
                                XAxisDateTime = monthValue,
                                UsageValue = 0,
                                CostValue = 0
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            // Each point holds a first-of-month date, so a monthly reading matches
                            // only when its AggregateDate falls on the first of a month.
                            if (chartPoint != null)
                            {
                                chartPoint.UsageValue = usage.Usage.GetValueOrDefault();
                                chartPoint.CostValue = usage.Cost.GetValueOrDefault();

                                totalUsage += chartPoint.UsageValue;
                                totalCost += chartPoint.CostValue;

                                maxUsage = Math.Max(chartPoint.UsageValue, maxUsage);
                                maxCost = Math.Max(chartPoint.CostValue, maxCost);
                            }
                        }
                    }
                    break;
            }

            return usageList;
        }

        //----------------------------Renewables---------------

        public static ObservableCollection<PowerUsageChart> GetRenewables(DateTime currentDate, string nmi, ChartPeriod period,
            out double maxUsage, out double totalUsage)
        {
            // Fills buyback into chart points for the chosen period but does not fetch data. It
            // reads the static _usageCacheList left by the last GetUsage call, so GetUsage must
            // run first for the same date and period, or the buckets are matched against readings
            // from another range. Before any GetUsage call the cache is null and the foreach
            // throws. Only readings that match a bucket add to totalUsage and maxUsage.
            maxUsage = 0;
            totalUsage = 0;

            var usageList = new ObservableCollection<PowerUsageChart>();

            switch (period)
            {
                case ChartPeriod.Day:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);

                        //add a point for each hour in the period
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            // Same hourly layout as the Day branch of GetUsage, so the cached
                            // hourly readings line up on the hour.
                            var currentDayDate = new DateTime(currentDate.Year, currentDate.Month, currentDate.Day);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = UsageHoursConversion.Convert24HourToAmPm(unitIndex),
                                XAxisDateTime = currentDayDate.AddHours(unitIndex)
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Hour == usage.AggregateDate.Hour);

                            if (chartPoint != null)
                            {
                                // A null Buyback counts as 0. Hours 9 through 15 fill DebsValue
                                // and every other hour fills RebsValue: for example, hour 12 goes
                                // to DebsValue and hour 16 to RebsValue. Both kinds count in the
                                // same total and maximum.
                                var value = usage.Buyback.GetValueOrDefault();

                                //from 9am, to 4pm
                                if (chartPoint.XAxisDateTime.Hour > 8 && chartPoint.XAxisDateTime.Hour < 16)
                                    chartPoint.DebsValue = value;
                                else
                                    chartPoint.RebsValue = value;

                                totalUsage += value;
                                maxUsage = Math.Max(value, maxUsage);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Week:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        // Uses the same Monday start as the usage week chart, with no lastYear
                        // shift.
                        var day = (int)currentDate.DayOfWeek == 0 ? 7 : (int)currentDate.DayOfWeek;
                        var startDate = currentDate.AddDays((day - 1) * -1);

                        //add only the value that appear in the period, add a default usage zero
                        for (var i = 0; i < numberUnitsInPeriod; i++)
                        {
                            // UsageValue is set to 0, but only RebsValue receives the buyback.
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = Enum.GetName(typeof(DayOfWeek), i),
                                XAxisDateTime = startDate.AddDays(i),
                                UsageValue = 0
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            if (chartPoint != null)
                            {
                                // From Week onward, all buyback goes into RebsValue and DebsValue
                                // is not set.
                                chartPoint.RebsValue = usage.Buyback.GetValueOrDefault();

                                totalUsage += chartPoint.RebsValue;
                                maxUsage = Math.Max(chartPoint.RebsValue, maxUsage);
                            }
                        }
                    }
                    break;
                case ChartPeriod.Bill:
                    {
                        var days = UnitsInPeriod(period, currentDate);
                        // Starts at currentDate with the cycle length from UnitsInPeriod, matching
                        // the Bill range that GetUsage queried.
                        var startDate = currentDate;

                        //add only the value that appear in the period, add a default usage zero
                        for (var unitIndex = 0; unitIndex < days; unitIndex++)
                        {
                            var dateValue = startDate.AddDays(unitIndex);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = dateValue.ToString("dd/MM"),
                                XAxisDateTime = dateValue,
                                UsageValue = 0
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            if (chartPoint != null)
                            {
                                chartPoint.RebsValue = usage.Buyback.GetValueOrDefault();

                                totalUsage += chartPoint.RebsValue;
                                maxUsage = Math.Max(chartPoint.RebsValue, maxUsage);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Month:
                    {
                        // Same first-of-month step back as GetUsage, but the labels here are dd/MM
                        // rather than dd.
                        if (currentDate.Day == 1)
                            currentDate = currentDate.AddDays(-1);

                        var startDate = new DateTime(currentDate.Year, currentDate.Month, 1);

                        // The day count follows the month being shown after the step back.
                        var days = UnitsInPeriod(period, currentDate);

                        //add only the value that appear in the period, add a default usage zero
                        for (var i = 0; i < days; i++)
                        {
                            var dateValue = startDate.AddDays(i);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = dateValue.ToString("dd/MM"),
                                XAxisDateTime = dateValue,
                                UsageValue = 0
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            if (chartPoint != null)
                            {
                                chartPoint.RebsValue = usage.Buyback.GetValueOrDefault();

                                totalUsage += chartPoint.RebsValue;
                                maxUsage = Math.Max(chartPoint.RebsValue, maxUsage);
                            }
                        }
                    }
                    break;

                case ChartPeriod.Year:
                    {
                        var numberUnitsInPeriod = UnitsInPeriod(period, currentDate);
                        var startDate = new DateTime(currentDate.Year, 1, 1);

                        //add only the value that appear in the period, add a default usage zero
                        for (var unitIndex = 0; unitIndex < numberUnitsInPeriod; unitIndex++)
                        {
                            var monthValue = startDate.AddMonths(unitIndex);
                            var chartPoint = new PowerUsageChart
                            {
                                XAxisValue = Enum.GetName(typeof(MonthOfYear), unitIndex),
                                XAxisDateTime = monthValue,
                                RebsValue = 0
                            };

                            usageList.Add(chartPoint);
                        }

                        //traverse through all usage in period
                        foreach (var usage in _usageCacheList)
                        {
                            //find an existing chart point
                            var chartPoint = usageList.FirstOrDefault(t => t.XAxisDateTime.Date == usage.AggregateDate.Date);

                            // The points hold first-of-month dates, so only monthly readings dated
                            // on the first of a month match. Unlike the other branches, the year
                            // points start with RebsValue at 0.
                            if (chartPoint != null)
                            {
                                chartPoint.RebsValue = usage.Buyback.GetValueOrDefault();

                                maxUsage = Math.Max(chartPoint.RebsValue, maxUsage);
                                totalUsage += chartPoint.RebsValue;
                            }
                        }
                    }
                    break;
            }

            return usageList;
        }

        #region Helper Functions

        /// <summary>
        /// Returns the number of chart buckets: 24 hours, 7 days, the days of dateTime's month, 12
        /// months, or the billing cycle length in whole days. Example: a dateTime in February 2024
        /// gives 29 for Month.
        /// </summary>
        private static int UnitsInPeriod(ChartPeriod period, DateTime dateTime)
        {
            var unitsInPeriod = 0;
            switch (period)
            {
                case ChartPeriod.Day:
                    unitsInPeriod = 24;
                    break;

                case ChartPeriod.Week:
                    //note: days between
                    unitsInPeriod = 7;
                    break;

                case ChartPeriod.Month:
                    //note: days between
                    unitsInPeriod = DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
                    break;

                case ChartPeriod.Year:
                    unitsInPeriod = 12;
                    break;

                case ChartPeriod.Bill:
                    //get forecast info
                    var forecastInfo =
                        DataRepositoryService.UsageForecastSummaryRepository.GetList(SessionInfo.PrimaryAccountNumber).ToList()?
                            .FirstOrDefault(f => f.ConsumerNumber == SessionInfo.PrimaryPropertyInfo.ConsumerNumber);
                    // TimeSpan.Days gives whole days, so a cycle from 1 January to 31 January
                    // gives 30. A missing forecast gives 0, and a missing start or end date
                    // becomes DateTime.MinValue in the subtraction.
                    unitsInPeriod = forecastInfo != null ? (forecastInfo.CycleEndDate.GetValueOrDefault() - forecastInfo.CycleStartDate.GetValueOrDefault()).Days : 0;
                    break;
            }

            return unitsInPeriod;
        }

        #endregion
    }
}
