/*
 * HTTP header names for the app id, the auth token and the correlation id.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiHeader
    {
        public const string AppIdTag = "App-Id";
        public const string TokenTag = "Auth-Token";
        public const string CorrelationIdTag = "X-Correlation-ID";
    }
}
