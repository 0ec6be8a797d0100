/*
 * One contact entry: its type, value, extra details and topic, with an integer Order.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncContactsResponse
    {
        public string Name { get; set; }
        public string ContactType { get; set; }
        public string Value { get; set; }
        public string AdditionalDetails { get; set; }
        public int Order { get; set; }
        public string Topic { get; set; }
    }
}
