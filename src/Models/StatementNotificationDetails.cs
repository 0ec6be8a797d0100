/*
 * Notification payload holding only the numeric id of a statement.
 */
namespace BralaVik.Models
{
    public class StatementNotificationDetails
    {
        public long StatementId { get; set; }
    }

}
