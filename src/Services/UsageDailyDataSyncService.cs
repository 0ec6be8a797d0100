/*
 * Fixes the usage sync to daily resolution. Fetching, saving and scheduling are all inherited, and
 * schedules are kept apart by this class's name.
 */
using System;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class UsageDailyDataSyncService : UsageDataSyncService
    {
        #region Constructors

        public UsageDailyDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(AggregateResolution.Daily, requestExpiry, syncOnLogin)
        {
        }

        #endregion
    }
}
