/*
 * Single outage route; unlike the other segments it begins with api/.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiOutageSignature
    {
        public const string Outages = "api/Outages";
    }
}
