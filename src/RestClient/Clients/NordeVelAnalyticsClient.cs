/*
 * Sends user feedback to the host API registered as 'Analytics' through one shared client
 * instance, and reports whether the server accepted it.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;

namespace BralaVik.RestClient.Clients
{
    public class NordeVelAnalyticsClient:HPBaseClient
    {
        /// <summary>
        /// Created once when the class is first used; the private constructor keeps every call on
        /// this one HttpClient and its headers.
        /// </summary>
        private static NordeVelAnalyticsClient _nordeVelAnalyticsClient = new NordeVelAnalyticsClient();
        private NordeVelAnalyticsClient() : base(ApiID: "Analytics", timeoutMs: 30000) { }

        public static async Task<bool> SendUserFeedbackAsync(DataSyncUserFeedbackRequest userFeedback)
        {
            bool retVal = true;
            var stringResponse = string.Empty;

            await HttpClientHelper.ExecuteAsync(async (CancellationToken) =>
            {
                // PostAsync returns null on a non-200 reply, so an empty or null result here means
                // failure.
                stringResponse = await _nordeVelAnalyticsClient.PostAsync("userfeedback", new JsonContent(userFeedback), false, false);
            });

            if (string.IsNullOrEmpty(stringResponse))
            {
                retVal = false;
            }
            else
            {
                // Text that is not valid JSON makes DeserializeObject throw to the caller; a
                // parsed reply with Success false is logged with the server's error message.
                var posBindingResponse = JsonConvert.DeserializeObject<DataSyncPutResponse>(stringResponse);
                if (!posBindingResponse.Success)
                {
                    retVal = false;
                    Logging.GetInstance().Log(Logging.Level.Error, "Error sending Feedback form", posBindingResponse.ErrorMessage);
                }
            }

            return retVal;
        }
    }
}
