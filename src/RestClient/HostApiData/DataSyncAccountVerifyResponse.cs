namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Answer of auth/accountverify. The app reads no member of it; a non-null answer is the
    /// result.
    /// </summary>
    public class DataSyncAccountVerifyResponse
    {
    }
}
