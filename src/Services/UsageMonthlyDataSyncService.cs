/*
 * Fixes the usage sync to monthly resolution. Fetching, saving and scheduling are all inherited,
 * and schedules are kept apart by this class's name.
 */
using System;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services
{
    public class UsageMonthlyDataSyncService : UsageDataSyncService
    {
        #region Constructors

        public UsageMonthlyDataSyncService(TimeSpan requestExpiry, bool syncOnLogin) :
            base(AggregateResolution.Monthly, requestExpiry, syncOnLogin)
        {
        }

        #endregion
    }
}
