/*
 * One discount a concession card gives. Its Order is a string, not an int.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncConcessionDiscount
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string Order { get; set; }
    }
}
