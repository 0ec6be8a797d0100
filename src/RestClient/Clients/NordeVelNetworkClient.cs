/*
 * Fetches meter data for an account through one shared static client instance. It posts the
 * account number as JSON and deserializes the reply, returning null when no response text is
 * captured.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.RestClient.Clients
{
	public class NordeVelNetworkClient : HPBaseClient
	{
		/// <summary>
		/// Create a new instance of the <see cref="NordeVelNetworkClient" /> class.
		/// </summary>
		private NordeVelNetworkClient()
			: base("Network", 30000)
		{
		}

		/// <summary>
		/// Created once at type initialisation and used by GetMetersAsync. Its constructor passes
		/// "Network" to the base class and, unlike the initialising client, sets no BaseAddress
		/// itself.
		/// </summary>
		private static NordeVelNetworkClient _nordeVelNetworkClient = new NordeVelNetworkClient();

		public static async Task<DataSyncMetersResponse?> GetMetersAsync(string accountNumber)
		{
			DataSyncMetersRequest metersData = new DataSyncMetersRequest()
			{
				AccountNumber = accountNumber
			};

			string response = string.Empty;
			await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelNetworkClient.PostAsync("meter", new JsonContent(metersData), false, false); });
            if (!string.IsNullOrEmpty(response))
			{
				return JsonConvert.DeserializeObject<DataSyncMetersResponse>(response);
			}

			return null;
		}
	}
}
