/*
 * A notification details record holding only a consumer number.
 */
namespace BralaVik.Models
{
    public class NMINotificationDetails
    {
        public string ConsumerNumber { get; set; }
    }
}
