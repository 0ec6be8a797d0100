/*
 * One outage tip, linked to its OutageTipCategory by OutageTipCategoryId, with an Order number.
 */
namespace BralaVik.Data.Models
{
    public class OutageTip
    {
        public int OutageTipId { get; set; }
        public string OutageTipCategoryId { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int Order { get; set; }
    }
}
