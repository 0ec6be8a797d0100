namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Data holds the PDF file (base64 in JSON) when Success is true.
    /// </summary>
    public class DataSyncStatementPdfResponse
    {
        public bool Success { get; set; }
        public byte[] Data { get; set; }
    }
}
