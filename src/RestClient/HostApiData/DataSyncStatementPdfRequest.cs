/*
 * Asks for a statement's PDF by the StatementId that DataSyncStatementResponse carries.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncStatementPdfRequest
    {
        public long StatementId { get; set; }
    }
}
