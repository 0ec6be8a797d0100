using SQLite;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A web page address, keyed by its id (see DataSyncUrl).
    /// </summary>
    public class HostUrl
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Url { get; set; }
    }
}
