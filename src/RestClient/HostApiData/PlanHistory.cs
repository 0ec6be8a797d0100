using System;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// A plan a property was on from PlanStart; a null PlanEnd means it still is.
    /// </summary>
    public class PlanHistory
    {
        public string PlanCode { get; set; }
        public string LowerPlanCode { get; set; }
        public DateTime PlanStart { get; set; }
        public DateTime? PlanEnd { get; set; }
    }
}
