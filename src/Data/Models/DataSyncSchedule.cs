using SQLite;
using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// When a data type was last synced, one row per DataType, UserName and ReferenceNumber.
    /// </summary>
    public class DataSyncSchedule
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string DataType { get; set; }
        public string UserName { get; set; }
        public string ReferenceNumber { get; set; }
        public DateTime LastTimeSynced { get; set; }
    }
}
