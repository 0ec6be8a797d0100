/*
 * MilaTro ledger of one property, keyed by account and consumer number, with ledger lines,
 * discounts and the breach state as a string.
 */
using System.Collections.Generic;
using BralaVik.Models;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncMilaTroLedgerResponse
    {
        public string AccountNumber { get; set; }
        public string ConsumerNumber { get; set; }
        public string BreachState { get; set; }
        public List<MilaTroLedger> Ledger { get; set; }
        public List<MilaTroLedgerDiscount> Discounts { get; set; }
    }
}
