/*
 * Login result with attempt counters and lockout data; RemainingTimeUntilNextRetry and
 * LockedOutTime are nullable, and Token is a plain string.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncLoginResponse
    {
        public bool Success { get; set; }
        public int MaxAttempts { get; set; }
        public int NumOfCurrentAttempts { get; set; }
        public TimeSpan? RemainingTimeUntilNextRetry { get; set; }
        public DateTime? LockedOutTime { get; set; }
        public string ErrorMessage { get; set; }
        public string Token { get; set; }
    }
}
