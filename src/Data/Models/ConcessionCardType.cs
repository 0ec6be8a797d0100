/*
 * Concession card type with a key, a display name and its discounts held as raw JSON.
 */
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class ConcessionCardType
    {
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string DiscountsJson { get; set; }
    }
}
