/*
 * Retrieves the payment configuration by posting to config through a single private RpcHttpClient
 * instance. It deserializes the reply into PaymentConfigResponse, or returns null when no body
 * came back.
 */
using BralaVik.RestClient.HostApiData;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BralaVik.RestClient.Clients
{   
    public class NordeVelPaymentClient : RpcHttpClient
    {
        private static NordeVelPaymentClient _nordeVelInitialisingClient = new NordeVelPaymentClient();

        #region Client Helper methods
        
        /// <summary>
        /// Uses RpcHttpClient's parameterless constructor, unlike the other clients in this folder,
        /// which pass a service name to HPBaseClient.
        /// </summary>
        private NordeVelPaymentClient()
        {
        }
		
        /// <summary>
        /// Get the stripe configuration and public key
        /// </summary>
        /// <returns></returns>
        public static async Task<PaymentConfigResponse> GetPaymentConfigurationAsync()
        {
            string stringResponse = string.Empty;

            await HttpClientHelper.ExecuteAsync(async cancel =>
            {
                // Sends no body; the two boolean arguments go to RpcHttpClient.PostAsync as they
                // are.
                stringResponse = await _nordeVelInitialisingClient.PostAsync("config", null, true, true);
            });

            if (!string.IsNullOrEmpty(stringResponse))
            {
                return JsonConvert.DeserializeObject<PaymentConfigResponse>(stringResponse);
            }

            return null;
        }

        #endregion
    }
}
