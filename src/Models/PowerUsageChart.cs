/*
 * One chart point: a numeric Y value with an X label and its date, usage, cost, RebsValue and
 * DebsValue figures, an optional usage date and the statement transactions it links to.
 */
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using System;

namespace BralaVik.Models
{
    /// <summary>
    /// Daily/hourly power usage chart data
    /// </summary>
    public class PowerUsageChart
    {
        public int Id { get; set; }
        public double YAxisValue { get; set; }
        public string XAxisValue { get; set; }
        public double UsageValue { get; set; }
        public double CostValue { get; set; }
        public double RebsValue { get; set; }
        public double DebsValue { get; set; }
        public DateTime XAxisDateTime { get; set; }
        public DateTime? UsageDate { get; set; }
        public TransactionListData TransactionData { get; set; }
    }
}
