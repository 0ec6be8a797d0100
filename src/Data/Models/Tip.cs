/*
 * A tip text for one property type and contract type, with an Order number.
 */
namespace BralaVik.Data.Models
{
    public class Tip
    {
        public string PropertyType { get; set; }
        public string ContractType { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public int Order { get; set; }
    }
}
