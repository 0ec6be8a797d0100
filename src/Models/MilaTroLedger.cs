/*
 * A plain ledger line: date and time, description, amount and balance.
 */
using System;

namespace BralaVik.Models
{
    public class MilaTroLedger
    {
        public DateTime DateTime { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public double Balance { get; set; }
    }
}
