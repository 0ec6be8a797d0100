/*
 * Implements IHPSyncNotificationClient without any network traffic: each method serializes the
 * request it would send, logs it at Debug level, and then answers from built-in JSON or a fixed
 * value. Unlike the static NordeVelNotificationClient, its methods are instance members, so
 * callers reach it through the interface. The history call still reads and writes the continuation
 * token under the same preference key as NordeVelNotificationClient, so both clients work with one
 * stored token. Failures while parsing the built-in JSON are logged at Debug and give a null
 * result.
 */
using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace BralaVik.RestClient.Clients
{
	public class NordeVelNotificationTestClient : IHPSyncNotificationClient
    {
        #region Test Jsons

        /// <summary>
        /// Equals the name of AppDataPersistenceKeys.NotificationContinuationToken, which
        /// NordeVelNotificationClient passes through ToString, so both clients read and write the
        /// same preference entry.
        /// </summary>
        private const string NotificationContinuationToken = "NotificationContinuationToken";
        /// <summary>
        /// Built-in reply that AcknowledgeNotification parses on every call.
        /// </summary>
        private const string _NotificationAcknowledgeTestJsonResponse = @"{
        ""Success"": ""true""
}";
		/// <summary>
		/// Built-in history page that GetNotificationList parses on every call. It has six entries:
		/// Outage items with Details objects and BillingStatement items whose Details is null. Its
		/// ContinuationToken is the value that gets stored.
		/// </summary>
		private const string _NotificationHistoryTestJsonResponse = @"{
  ""Notifications"": [
    {
      ""NotificatioId"": ""c5ea526f-37b2-4266-bad2-c7acda515223"",
      ""Title"": ""HP"",
      ""Body"": ""OUTAGE!!!!"",
      ""Type"": ""Outage"",
      ""CreatedDateTime"": ""2017-06-29T07:00:00"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""DetectedDateTime"": ""2017-06-29T07:00:00"",
        ""ResolvedDateTime"": null,
        ""EstimatedFixDateTime"": ""2017-06-29T13:00:00"",
        ""LastUpdatedDateTime"": ""2017-06-29T07:00:00"",
        ""Details"": ""Storm damage"",
       ""Address"": ""1 Main st, Broome"",
        ""AccountNumber"": ""422716""
      }
    },
    {
      ""NotificatioId"": ""c5ea526f-37b2-4266-bad2-c7acda515224"",
      ""Title"": ""HP"",
      ""Body"": ""another OUTAGE!!!!"",
      ""Type"": ""Outage"",
      ""CreatedDateTime"": ""2017-06-29T07:00:00"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""DetectedDateTime"": ""2017-06-29T07:00:00"",
        ""ResolvedDateTime"": null,
        ""EstimatedFixDateTime"": ""2017-06-29T13:00:00"",
        ""LastUpdatedDateTime"": ""2017-06-29T07:00:00"",
        ""Details"": ""Storm damage"",
       ""Address"": ""1 Main st, Broome"",
        ""AccountNumber"": ""422716""
      }
    },
    {
      ""NotificatioId"": ""c5ea526f-37b2-4266-bad2-c7acda515225"",
      ""Title"": ""HP"",
      ""Body"": ""gee and another one!!!"",
      ""Type"": ""Outage"",
      ""CreatedDateTime"": ""2017-06-29T07:00:00"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""DetectedDateTime"": ""2017-06-29T07:00:00"",
        ""ResolvedDateTime"": null,
        ""EstimatedFixDateTime"": ""2017-06-29T13:00:00"",
        ""LastUpdatedDateTime"": ""2017-06-29T07:00:00"",
        ""Details"": ""Storm damage"",
       ""Address"": ""1 Main st, Broome"",
        ""AccountNumber"": ""422716""
      }
    },
    {
      ""NotificatioId"": ""78a03b32-e48c-46da-ac22-368c82096027"",
      ""Title"": ""New Statement"",
      ""Body"": ""ggg35"",
      ""Type"": ""BillingStatement"",
      ""CreatedDateTime"": ""2017-06-28T05:29:29.083"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": null
    },
    {
      ""NotificatioId"": ""c6c44f93-f645-4aff-acb6-8f25a5bb837c"",
      ""Title"": ""New Statement"",
      ""Body"": ""ggg3576"",
      ""Type"": ""BillingStatement"",
      ""CreatedDateTime"": ""2017-06-28T05:36:16.68"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": null
    },
    {
      ""NotificatioId"": ""8338fcbf-c117-4862-862f-043e4aaf53e1"",
      ""Title"": ""New Statement"",
      ""Body"": ""ggg35762"",
      ""Type"": ""BillingStatement"",
      ""CreatedDateTime"": ""2017-06-28T05:37:02.31"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": null
    }
  ],
  ""ContinuationToken"": ""13""
}";

		#endregion

		#region Client Helper Methods

		/// <summary>
		/// Always reports success after an empty task; nothing is registered and the argument is
		/// not read.
		/// </summary>
		public async Task<bool?> GetNotificationRegistrationAsync(NotificationAuth notificationAuth)
        {
            await Task.Run(() =>
            {
            });

            return true;
        }
        /// <summary>
        /// Gets the notification list.
        /// </summary>
        /// <returns>The notification list.</returns>
        public async Task<DataSyncNotificationHistoryResponse> GetNotificationList()
        {
            // The request is built from the stored token and device id only so it can be
            // serialized and logged, and the blocking .Result runs on a thread-pool thread. An
            // exception here, such as one from resolving IAppInfo, is outside the try below and
            // reaches the caller.
            await Task.Run(() =>
            {
                string token = Xamarin.Essentials.Preferences.Get(NotificationContinuationToken, null);
                var notificationListRequest = new DataSyncNotificationHistoryRequest { DeviceId = DependencyService.Get<IAppInfo>().DeviceId, ContinuationToken = token };
                var stringPayload = new JsonContent(notificationListRequest).ReadAsStringAsync().Result;
                Logging.GetInstance().Log(Logging.Level.Debug, "Send Notification Settings", stringPayload);
            });

            DataSyncNotificationHistoryResponse result = null;
            try
            {
                // Parsed again on each call, so every caller gets new objects with the same
                // content.
                result = JsonConvert.DeserializeObject<DataSyncNotificationHistoryResponse>(_NotificationHistoryTestJsonResponse);
                if (result != null)
                {
                    // Stores the built-in token, so from the second call on the logged request
                    // carries it.
                    Xamarin.Essentials.Preferences.Set(NotificationContinuationToken, result.ContinuationToken);
                }
            }
            catch (Exception ex)
            {
                // Parse errors are logged at Debug, not at Error as in NordeVelNotificationClient,
                // and the method then returns null.
                Logging.GetInstance().Log(Logging.Level.Debug, ex.Message, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Sets the notification settings.
        /// </summary>
        /// <returns>true if success </returns>
        /// <param name="settings">request parameters.</param>
        public async Task<bool> SetNotificationSettings(DataSyncNotificationSettingsRequest settings)
        {
            // Serializes and logs a settings request at Debug, then reports success
            // unconditionally; no reply is parsed.
            await Task.Run(() =>
            {
                var stringPayload = new JsonContent(new DataSyncNotificationSettingsRequest()).ReadAsStringAsync().Result;
                Logging.GetInstance().Log(Logging.Level.Debug, "Send Notification Settings", stringPayload);
            });

            return true;
        }

        /// <summary>
        /// Acknowledges the message.
        /// </summary>
        /// <returns>The acknowledge response, or <c>null</c> if it could not be read.</returns>
        /// <param name="notificationId">Notification identifier.</param>
        public async Task<DataSyncNotificationAcknowledgeResponse> AcknowledgeNotification(string notificationId)
        {
            // Serializes and logs the acknowledge request for notificationId, then answers from
            // the built-in reply whatever the id is.
            await Task.Run(() =>
            {
                var notificationAcknowledgeRequest = new DataSyncNotificationAcknowledgeRequest
                {
                    NotificationId = notificationId,
                };

                var stringPayload = new JsonContent(notificationAcknowledgeRequest).ReadAsStringAsync().Result;
                Logging.GetInstance().Log(Logging.Level.Debug, "Send Notification Acknowledge request", stringPayload);
            });

            // Stays null only if parsing the built-in JSON throws.
            DataSyncNotificationAcknowledgeResponse result = null;
            try
            {

                result = JsonConvert.DeserializeObject<DataSyncNotificationAcknowledgeResponse>(_NotificationAcknowledgeTestJsonResponse);
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Debug, ex.Message, ex.StackTrace);
            }

            return result;
        }

        #endregion
    }
}
