using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// Dashboard state of one property. Type is "onpeak", "offpeak", "peakfree" or "Message";
    /// OnPeakJson and MessageJson hold a MilaTroDashboardOnPeak and a MilaTroDashboardMessage as
    /// JSON (the text "null" when absent).
    /// </summary>
    public class MilaTroDashboard
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Type { get; set; }
        public string OnPeakJson { get; set; }
        public string MessageJson { get; set; }
    }
}
