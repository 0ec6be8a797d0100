/*
 * Usage query by consumer and resolution.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncUsageRequest
    {
        public string ConsumerNumber { get; set; }

        public AggregateResolution Resolution { get; set; }
        /// <summary>
        /// A null ConsumerNumber prints as empty text, giving ConsumerNumber=, before the
        /// Resolution name.
        /// </summary>
        public override string ToString()
        {
            return $"[DataSyncUsageRequest: ConsumerNumber={ConsumerNumber}, Resolution={Resolution}]";
        }
    }
}
