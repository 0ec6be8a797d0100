namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// The allowance terms of a MilaTro plan; Discounts has one rate per discount level.
    /// </summary>
    public class DataSyncMilaTro
    {
        public string DisplayName { get; set; }
        public double PeakAllowance { get; set; }
        public double[] Discounts { get; set; }
        public double MonthlyPayment { get; set; }
        public double AnnualPayment { get; set; }
    }
}
