/*
 * One tip with PropertyType and ContractType strings, a title, a body and an integer Order.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncTipsResponse
    {
        public string PropertyType { get; set; }
        public string ContractType { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int Order { get; set; }
    }
}
