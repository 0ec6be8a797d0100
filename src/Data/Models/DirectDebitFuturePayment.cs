namespace BralaVik.Data.Models
{
    /// <summary>
    /// An upcoming direct debit payment of an arrangement.
    /// </summary>
    public class DirectDebitFuturePayment : ScheduledPayment
    {
    }
}
