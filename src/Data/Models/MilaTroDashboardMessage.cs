/*
 * The message of a MilaTroDashboard, kept there as JSON in MessageJson.
 */
namespace BralaVik.Data.Models
{
    public class MilaTroDashboardMessage
    {
        public string Type { get; set; }
        public string SubType { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
    }
}
