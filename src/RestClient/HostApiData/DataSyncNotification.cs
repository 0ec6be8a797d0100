/*
 * One notification; Details is typed object, so it can hold any shape, and the nullable
 * AcknowledgementDateTime defaults to null.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public string Type { get; set; }
        public DateTime CreatedDateTime { get; set; }
        public bool AcknowledgementRequired { get; set; }
        public DateTime? AcknowledgementDateTime { get; set; }
        public Object Details { get; set; }
    }
}
