namespace BralaVik.Data.Models
{
    /// <summary>
    /// A meter of one property of an account, with its connection state (see
    /// DataSyncMetersResponse.MeterStatus).
    /// </summary>
    public class Meter
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public string MeterNumber { get; set; }
        public string MeterConnectionState { get; set; }
    }
}
