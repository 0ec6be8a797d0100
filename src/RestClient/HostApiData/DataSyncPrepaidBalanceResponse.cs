/*
 * Prepaid balance snapshot for one account; all amounts and DaysRemaining are double, so
 * DaysRemaining can be fractional.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPrepaidBalanceResponse
    {
        public string AccountNumber { get; set; }
        public double AccountBalance { get; set; }
        public double DaysRemaining { get; set; }
        public double FullCreditBalance { get; set; }
        public double PreviousDayCost { get; set; }
        public double EmergencyCredit { get; set; }
    }
}
