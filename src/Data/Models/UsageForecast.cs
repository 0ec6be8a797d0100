using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// The spend forecast of one property for its current cycle. A row with -1 amounts marks an
    /// account for which the back end returned no forecast.
    /// </summary>
    public class UsageForecast
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public double CurrentSpend { get; set; }
        public double SpendPerDay { get; set; }
        public double CycleEndSpendEstimate { get; set; }
        public DateTime? CycleStartDate { get; set; }
        public DateTime? CycleEndDate { get; set; }
    }
}
