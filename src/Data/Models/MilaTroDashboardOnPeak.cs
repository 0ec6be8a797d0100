namespace BralaVik.Data.Models
{
    /// <summary>
    /// Figures are null when the service sends none.
    /// </summary>
    public class MilaTroDashboardOnPeak
    {
        public string UsageStatus { get; set; }
        public double? UnitsUsed { get; set; }
        public double? MinutesLeft { get; set; }
        public double? LastPeakUsed { get; set; }
    }
}
