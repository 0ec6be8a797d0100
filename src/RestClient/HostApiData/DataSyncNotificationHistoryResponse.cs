/*
 * History page of notifications plus a ContinuationToken that has the same name as the request
 * field.
 */
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationHistoryResponse
    {
        public string ContinuationToken { get; set; }
        public List<DataSyncNotification> Notifications { get; set; }
    }
}
