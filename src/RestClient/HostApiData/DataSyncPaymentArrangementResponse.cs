using System;
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// The payment arrangements of all accounts, each with its standard and direct debit
    /// payments.
    /// </summary>
    public class DataSyncPaymentArrangementResponse
    {
        public List<PaymentArrangement> PaymentArrangements { get; set; }

        public class PaymentArrangement
        {
            public string AccountNumber { get; set; }
            public List<Payment> StandardPayments { get; set; }
            public List<Payment> DirectDebitPayments { get; set; }
        }

        public class Payment
        {
            public double Amount { get; set; }
            public string Description { get; set; }
            public DateTime DueDate { get; set; }
        }
    }
}
