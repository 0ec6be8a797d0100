/*
 * Answer to an account removal, with Success as its only member.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncAccountRemoveResponse
    {
        public bool Success { get; set; }
    }
}
