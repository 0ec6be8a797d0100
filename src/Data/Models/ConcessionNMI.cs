/*
 * A SQLite table row keyed by concession card number, tying each card's name and type to account
 * and consumer numbers.
 */
using SQLite;

namespace BralaVik.Data.Models
{
    public class ConcessionNMI
    {
        [PrimaryKey]
        public string ConcessionCardNumber { get; set; }

        public string ConcessionCardName { get; set; }

        public string CardType { get; set; }

        public string AccountNumber { get; set; }

        public string ConsumerNumber { get; set; }
    }
}
