namespace BralaVik.Data.Models
{
    /// <summary>
    /// A standard payment of an arrangement.
    /// </summary>
    public class PaymentArrangement : ScheduledPayment
    {
    }
}
