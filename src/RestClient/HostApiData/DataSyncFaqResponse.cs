/*
 * One FAQ entry: a question and its answer under a topic, with an integer Order.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncFaqResponse
    {
        public string Topic { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public int Order { get; set; }
    }
}
