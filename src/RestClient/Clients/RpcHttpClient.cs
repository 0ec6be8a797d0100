/*
 * Builds an HPBaseClient whose requests carry a fixed Api-Token header, accept JSON, and target
 * the URL of the repository entry with id "Payment".
 */
namespace BralaVik.RestClient.Clients
{
    public class RpcHttpClient : HPBaseClient
    {
        public RpcHttpClient() : base(string.Empty, 120000)
        {
            // Clearing first removes any default headers already on the client, so only the two
            // added below remain.
            this.HttpClient.DefaultRequestHeaders.Clear();
            this.HttpClient.DefaultRequestHeaders.Add("Api-Token", "<API_TOKEN>");
            this.HttpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
            this.HttpClient.BaseAddress = new System.Uri(Services.DataRepositoryService.HostApiRepository.GetById("Payment").Url);
        }
    }
}
