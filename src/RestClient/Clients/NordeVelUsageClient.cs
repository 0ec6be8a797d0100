/*
 * Runs three usage queries through one HPBaseClient instance bound to the Usage service: each
 * posts a request object as JSON to its own relative path and deserializes the string reply. They
 * differ in how they handle a reply with no data. GetUsageAsync returns null for an empty body,
 * and GetUsageForecastAsync also treats a literal null body as no data and logs it.
 * DownloadMyUsageAsync passes the body straight to the deserializer.
 */
using BralaVik.RestClient.HostApiData;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;

namespace BralaVik.RestClient.Clients
{
	public class NordeVelUsageClient : HPBaseClient
    {
        #region Static Members

        private static NordeVelUsageClient _nordeVelUsageClient = new NordeVelUsageClient();

        #endregion

        #region Client Helper methods

        private NordeVelUsageClient() : base("Usage", 30000)
        {
        }

        public static async Task<DataSyncUsageResponse> GetUsageAsync(string consumerNumber, AggregateResolution resolution)
        {
			// Stays null unless a non-empty body is parsed.
			DataSyncUsageResponse result = null;
			var usageRequest = new DataSyncUsageRequest
			{
				ConsumerNumber = consumerNumber,
				Resolution = resolution
			};

			var response = string.Empty;

			await HttpClientHelper.ExecuteAsync(async cancel =>
			{
				response = await _nordeVelUsageClient.PostAsync("get", new JsonContent(usageRequest));
			});

			if (!string.IsNullOrEmpty(response))
			{
				result = JsonConvert.DeserializeObject<DataSyncUsageResponse>(response);
			}

			return result;
		}

        public static async Task<List<DataSyncUsageForecastResponse>> GetUsageForecastAsync(string accountNumber)
        {
            List<DataSyncUsageForecastResponse> responseList = null;
            var usageRequest = new DataSyncUsageForecastRequest
            {
                AccountNumber = accountNumber
            };

            var response = string.Empty;

            await HttpClientHelper.ExecuteAsync(async cancel =>
            {
                response = await _nordeVelUsageClient.PostAsync("stats/forecast", new JsonContent(usageRequest));
            });

            // ToLower makes the null check case-insensitive: a body of "NULL" becomes "null", so
            // parsing is skipped and responseList stays null, which the next check then logs.
            if (!string.IsNullOrEmpty(response) && response.ToLower() != "null")
            {
                responseList = JsonConvert.DeserializeObject<List<DataSyncUsageForecastResponse>>(response);
            }

            //if not data set.
            if (responseList == null || responseList.Count == 0)
            {
                // Logs an error for both a null list and an empty list, but the method still
                // returns whichever it got, so callers must handle both.
                Logging.GetInstance().Log(Logging.Level.Error, $"No forecast data for account: {accountNumber}","");
            }

            return responseList;
        }

		public static async Task<DataSyncDownloadMyUsageResponse> DownloadMyUsageAsync(string accountNumber, string consumerNumber, DateTime startDate, DateTime endDate)
		{
			// Carries the account, the consumer and the date range to stats/download, with the
			// dates placed in the request exactly as passed.
			var usageRequest = new DataSyncDownloadMyUsageRequest
			{
				AccountNumber = accountNumber,
				ConsumerNumber = consumerNumber,
				StartDate = startDate,
				EndDate = endDate
			};

			var response = string.Empty;

			await HttpClientHelper.ExecuteAsync(async cancel =>
			{
				response = await _nordeVelUsageClient.PostAsync("stats/download", new JsonContent(usageRequest));
			});

			return JsonConvert.DeserializeObject<DataSyncDownloadMyUsageResponse>(response);
		}

		#endregion
	}
}
