using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// One usage interval of a consumer. Each figure is null when the service sent no value.
    /// </summary>
    public abstract class UsageData
    {
        public string ConsumerNumber { get; set; }
        public DateTime AggregateDate { get; set; }
        public double? Usage { get; set; }
        public double? Cost { get; set; }
        public double? Buyback { get; set; }
    }
}
