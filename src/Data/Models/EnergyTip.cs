namespace BralaVik.Data.Models
{
    /// <summary>
    /// An energy saving tip for one appliance type.
    /// </summary>
    public class EnergyTip
    {
        public string ApplianceId { get; set; }
        public string ContractType { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int Order { get; set; }
    }
}
