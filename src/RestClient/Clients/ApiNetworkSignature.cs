/*
 * Single route segment for meter lookups in the network area.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiNetworkSignature
    {
        public const string GetMeterTag = "meter";
    }
}
