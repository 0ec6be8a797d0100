using SQLite;
using System;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A received notification. NotificatioId is the back end's id; Id is the local row key.
    /// </summary>
    public class Notification
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string NotificatioId { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime ReceivedDT { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public bool AcknowledgementRequired { get; set; }
        public DateTime? AcknowledgementDateTime { get; set; }
        public bool AcknowledgementBackendConfirmed { get; set; }
        public string NotificationParameterJson { get; set; }
        public bool HasNotBeenReadYet { get; set; }
    }
}
