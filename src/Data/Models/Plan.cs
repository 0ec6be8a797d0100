namespace BralaVik.Data.Models
{
    /// <summary>
    /// A tariff plan, keyed by PlanCode. MilaTroJson holds its DataSyncMilaTro as JSON.
    /// </summary>
    public class Plan
    {
        public string PlanCode { get; set; }
        public string PlanType { get; set; }
        public string PropertyType { get; set; }
        public double FixedCharge { get; set; }
        public double VariableCharge { get; set; }
        public string MilaTroJson { get; set; }
    }
}
