using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// The appliance list of the spending calculator; the items have the shape of the stored
    /// rows.
    /// </summary>
    public class DataSyncAppliancesResponse
    {
        public List<Data.Models.Appliance> Appliances { get; set; }
        public List<Data.Models.ApplianceCategory> ApplianceCategories { get; set; }
    }
}
