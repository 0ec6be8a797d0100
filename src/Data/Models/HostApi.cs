using SQLite;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// Base URL of one back-end service, looked up by Name.
    /// </summary>
    public class HostApi
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
