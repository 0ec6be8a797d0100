using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// A concession card type and the discounts it gives.
    /// </summary>
    public class DataSyncConcessionCard
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public List<DataSyncConcessionDiscount> Discounts { get; set; }
    }
}
