/*
 * Notification type strings; several values differ from their identifiers, so it is the constant
 * value, not its name, that has to match.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncNotificationId
    {
        public const string AllType = "AllType";

        /// <summary>
        /// The value is singular Outage, while DataSyncNotificationSettingsId.Outages is plural.
        /// </summary>
        public const string Outages = "Outage";
        /// <summary>
        /// The value is BillingStatement.
        /// </summary>
        public const string Statements = "BillingStatement";
        /// <summary>
        /// The value drops the BralaVik prefix, as ReduceUsage does, but TemporarySuspensionOfPeak
        /// keeps it.
        /// </summary>
        public const string BralaVikUsageExceeded = "UsageExceeded";
        public const string BralaVikReduceUsage = "ReduceUsage";
        public const string BralaVikTemporarySuspensionOfPeak = "BralaVikTemporarySuspensionOfPeak";
        public const string GeneralAlert = "GeneralAlert";
        public const string Prepaid_Disconnecting = "Prepaid_Disconnecting";
        public const string Prepaid_RebateApplied = "Prepaid_RebateApplied";
        public const string Prepaid_LowCredit = "Prepaid_LowCredit";
        public const string Prepaid_Reconnect = "Prepaid_Reconnect";
        public const string Prepaid_Payment = "Prepaid_Payment";
        public const string Prepaid_General = "Prepaid_General";
        public const string BillPrediction = "BillPrediction";
    }
}
