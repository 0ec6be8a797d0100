namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// A concession card registered on a property; CardType is a DataSyncConcessionCard key.
    /// </summary>
    public class PropertyConcessionCard
    {
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string CardName { get; set; }
    }
}
