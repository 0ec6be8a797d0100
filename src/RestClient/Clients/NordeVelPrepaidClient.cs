/*
 * Posts an account number to the prepaid balance endpoint through one shared HPBaseClient
 * instance. It returns the parsed DataSyncPrepaidBalanceResponse, or null when the reply body is
 * empty.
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
	/// <summary>
	/// HP sync prepaid client.
	/// This client handles all requests which relate to the prepaid APIs 
	/// </summary>
	public class NordeVelPrepaidClient : HPBaseClient
    {
        #region Static Members

        /// <summary>
        /// Created once when the type is initialised; because the constructor is private, every
        /// balance request goes through this instance.
        /// </summary>
        private static NordeVelPrepaidClient _nordeVelPrepaidClient = new NordeVelPrepaidClient();

        #endregion

        #region Client Helper methods

        private NordeVelPrepaidClient() : base("Prepaid", 30000)
        {
        }

		public static async Task<DataSyncPrepaidBalanceResponse> GetBalanceAsync(string accountNumber)
        {
			var balanceData = new DataSyncPrepaidBalanceRequest()
			{
				AccountNumber = accountNumber,
			};

            string stringResponse = string.Empty;

			await HttpClientHelper.ExecuteAsync(async cancel =>
			{
				stringResponse = await _nordeVelPrepaidClient.PostAsync("balance", new JsonContent(balanceData));
			});

			// A null or empty body means no balance is returned; exceptions from the request or
			// from parsing are not caught here and reach the caller.
			if (!string.IsNullOrEmpty(stringResponse))
			{
				return JsonConvert.DeserializeObject<DataSyncPrepaidBalanceResponse>(stringResponse);
			}

			return null;
		}

        #endregion
    }
}
