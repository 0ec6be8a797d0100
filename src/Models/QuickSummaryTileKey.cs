/*
 * String keys naming the kinds of quick summary tile, covering outages, period and daily
 * summaries, usage, buyback, balances, projected bill, daily cost and a custom tile. Being
 * constants, their values are compiled into callers.
 */
namespace BralaVik.Models
{
    public class QuickSummaryTileKey
    {
        public const string Outages = "Outages";
        public const string PeriodSummary = "PeriodSummary";
        public const string DailyUsage = "DailyUsage";
        public const string HourlyUsage = "HourlyUsage";
        public const string PeriodREBuyback = "PeriodREBuyback";
        public const string DailyREBuyback = "DailyREBuyback";
        public const string AccountBalance = "AccountBalance";
        public const string MeterBalance = "MeterBalance";
        public const string ProjectedBill = "ProjectedBill";
        public const string DailyCost = "DailyCost";
        public const string Custom = "Custom";
    }
}
