namespace BralaVik.Data.Models
{
    /// <summary>
    /// The plan status of one account.
    /// </summary>
    public class PlanStatus
    {
        public string AccountNumber { get; set; }
    }
}
