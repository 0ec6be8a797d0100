/*
 * A single public Success field, not a property.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPasscodeResponse
    {
        public bool Success;
    }
}
