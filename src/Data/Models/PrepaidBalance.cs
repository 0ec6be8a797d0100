namespace BralaVik.Data.Models
{
    /// <summary>
    /// One prepaid balance per account, with the figures of DataSyncPrepaidBalanceResponse.
    /// </summary>
    public class PrepaidBalance
    {
        public string AccountNumber { get; set; }
        public double AccountBalance { get; set; }
        public double DaysRemaining { get; set; }
        public double FullCreditBalance { get; set; }
        public double PreviousDayCost { get; set; }
        public double EmergencyCredit { get; set; }
    }
}
