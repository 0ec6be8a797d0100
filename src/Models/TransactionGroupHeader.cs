/*
 * Header for a group of transactions under one statement, holding its id, date and balance.
 */
using BralaVik.RestClient.HostApiData;
using System;

namespace BralaVik.Models
{
    /// <summary>
    /// The grouping header for transactions
    /// </summary>
    public class TransactionGroupHeader
    {
        private string _statementDesc = null;
        public long StatementId;

        public string StatementDesc
        {
            get
            {
                // With no description it shows AccountInfo.MagicTransactionsSinceLastBillDesc;
                // otherwise the stored text gets a "#" prefix, so "1234" reads "#1234".
                if (string.IsNullOrEmpty(_statementDesc)) return AccountInfo.MagicTransactionsSinceLastBillDesc;
                return "#" + _statementDesc;
            }
            set
            {
                _statementDesc = value;
            }
        }

        public DateTime StatementDate { get; set; }

        public double Balance { get; set; }
    }
}
