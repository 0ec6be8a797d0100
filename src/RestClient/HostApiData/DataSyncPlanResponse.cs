namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// A tariff plan; MilaTro is null for plans of other types.
    /// </summary>
    public class DataSyncPlanResponse
    {
        public string PlanCode { get; set; }
        public string PlanType { get; set; }
        public string PropertyType { get; set; }
        public double FixedCharge { get; set; }
        public double VariableCharge { get; set; }
        public DataSyncMilaTro MilaTro { get; set; }
    }
}
