/*
 * Fetches outage data by posting with no body to api/Outages through one shared HPBaseClient
 * instance, and returns the parsed reply or null when the body is empty.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Data;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.RestClient.Clients
{
	public class NordeVelOutageClient : HPBaseClient
    {
        #region Static Members

        private static NordeVelOutageClient _OutageClient = new NordeVelOutageClient();

        #endregion

        #region Client Helper Methods

        private NordeVelOutageClient() : base("Outages", 30000)
        {
        }

        /// <summary>
        /// Exceptions from the request or from parsing are not caught here and reach the caller.
        /// </summary>
        public static async Task<DataSyncOutageResponse> GetOutageAsync()
        {
			string response = string.Empty;

			await HttpClientHelper.ExecuteAsync(async cancel =>
			{
				response = await _OutageClient.PostAsync("api/Outages");
			});

			if (!string.IsNullOrEmpty(response))
			{
				return JsonConvert.DeserializeObject<DataSyncOutageResponse>(response);
			}

			return null;
		}

        #endregion
    }
}
