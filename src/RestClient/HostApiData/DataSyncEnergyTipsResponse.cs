/*
 * One energy tip for an appliance type and a contract type, with a title, a body and an integer
 * Order.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncEnergyTipsResponse
    {
        public string ApplianceType { get; set; }
        public string ContractType { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int Order { get; set; }
    }
}
