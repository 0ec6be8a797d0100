/*
 * Balance row keyed by AccountNumber, which allows one row per account, with the overdue amount
 * and the earliest overdue date.
 */
using SQLite;
using System;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class BillingBalance
    {
        [PrimaryKey]
        public string AccountNumber { get; set; }
        public double Balance { get; set; }
        public DateTime EarliestOverdueDate { get; set; }
        public double OverdueAmount { get; set; }
    }
}
