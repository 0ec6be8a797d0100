/*
 * Fixes the usage sync to hourly resolution. Fetching, saving and scheduling are all inherited,
 * and schedules are kept apart by this class's name.
 */
using System;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class UsageHourlyDataSyncService : UsageDataSyncService
    {
        #region Constructors

        public UsageHourlyDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(AggregateResolution.Hourly, requestExpiry, syncOnLogin)
        {
        }

        #endregion
    }
}
