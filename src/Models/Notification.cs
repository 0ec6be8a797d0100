/*
 * A plain notification record with title, body, icon, and creation and receipt times. It also
 * carries an optional acknowledgement time, a read flag and its parameters kept as a raw JSON
 * string.
 */
using System;
using Newtonsoft.Json;

namespace BralaVik.Models
{
    public class Notification
    {
        public string NotificatioId { get; set; }

        public string Type { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public string IdentificationString { get; set; }

        public string Icon { get; set; }

        public DateTime ReceivedDT { get; set; }

        public DateTime CreatedDT { get; set; }

        public DateTime? AcknowledgementDateTime { get; set; }

        public string NotificationParameterJson { get; set; }

        public bool HasNotBeenReadYet { get; set; }
    }
}
