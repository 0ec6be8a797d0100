/*
 * Concession card types with their discounts, plus Settings such as the card limit per NMI.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncConcessionResponse
    {
        public List<DataSyncConcessionCard> CardTypes { get; set; }
        public Settings Settings { get; set; }
    }
}
