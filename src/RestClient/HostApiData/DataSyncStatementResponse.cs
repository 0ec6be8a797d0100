/*
 * One account statement: its balances, its statement and due dates, and the StatementId that
 * DataSyncStatementPdfRequest sends.
 */
using System;

namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncStatementResponse
    {
        public long StatementId { get; set; }
        public string AccountNumber { get; set; }
        public double OpenBalance { get; set; }
        public double CloseBalance { get; set; }
        public DateTime StatementDate { get; set; }
        public DateTime DueDate { get; set; }
    }
}
