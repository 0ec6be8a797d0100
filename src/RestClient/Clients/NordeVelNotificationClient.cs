/*
 * Wraps one shared HTTP client for the notification service behind static methods. Each method
 * builds a request object, posts it as JSON to a relative path through
 * HttpClientHelper.ExecuteAsync, and deserializes the reply body with Newtonsoft.Json. The body
 * string assigned inside the callback is the only value carried back to the method, and an empty
 * body becomes null or false instead of being parsed. The history call keeps a continuation token
 * in app preferences, so each call resumes from the token saved by the last call that parsed a
 * reply. Registration and acknowledgement let exceptions reach the caller, while history and
 * settings catch and log them.
 */
using BralaVik.Data;
using BralaVik.Data.Models;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.RestClient.Clients
{   
    /// <summary>
    /// Callers reach this class only through its static methods; the private constructor and the
    /// static field below make that field the only instance.
    /// </summary>
    public class NordeVelNotificationClient : HPBaseClient
    {
        /// <summary>
        /// Created when the type is first initialised and used by every static method, so all
        /// notification requests go through this one base client.
        /// </summary>
        private static NordeVelNotificationClient _nordeVelNotificationClient = new NordeVelNotificationClient();

        private const string _NotificationHistoryTestJsonResponse = @"{
  ""Notifications"": [
    {
      ""NotificatioId"": ""c5ea526f-37b2-4266-bad2-c7acda515223"",
      ""Title"": ""There is an outage in your area"",
      ""Body"": ""Stay safe"",
      ""Type"": ""Outage"",
      ""CreatedDateTime"": ""2017-06-29T07:00:00"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""ConsumerNumber"": ""80017834836"",
      ""Details"": {
        ""ConsumerNumber"": ""80017834836"",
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
      ""Title"": ""Your bill for this month"",
      ""Body"": """",
      ""Type"": ""BillingStatement"",
      ""CreatedDateTime"": ""2017-06-29T07:00:00"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""80017834836"",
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
      ""Title"": ""You exceeded your allowance"",
      ""Body"": ""You used 5.2 units between 6 pm and 7 pm.  This exceeded your peak allowance of 5 units per hour."",
      ""Type"": ""UsageExceeded"",
      ""CreatedDateTime"": ""2017-06-28T05:29:29.083"",
      ""AcknowledgementRequired"": true,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""180017834836"",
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
      ""NotificatioId"": ""78a03b32-e48c-46da-ac22-368c82096444"",
      ""Title"": ""You exceeded your allowance"",
      ""Body"": ""You used 5.2 units between 6 pm and 7 pm.  This exceeded your peak allowance of 5 units per hour."",
      ""Type"": ""UsageExceeded"",
      ""CreatedDateTime"": ""2017-06-28T05:29:29.083"",
      ""AcknowledgementRequired"": true,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""280017834836"",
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
      ""NotificatioId"": ""78a03b32-e48c-46da-ac22-368c82096333"",
      ""Title"": ""You exceeded your allowance"",
      ""Body"": ""You used 5.2 units between 6 pm and 7 pm.  This exceeded your peak allowance of 5 units per hour."",
      ""Type"": ""UsageExceeded"",
      ""CreatedDateTime"": ""2017-06-28T05:29:29.083"",
      ""AcknowledgementRequired"": true,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""380017834836"",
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
      ""NotificatioId"": ""78a03b32-e48c-46da-ac22-368c82096099"",
      ""Title"": ""You exceeded your allowance"",
      ""Body"": ""You used 5.2 units between 6 pm and 7 pm.  This exceeded your peak allowance of 5 units per hour."",
      ""Type"": ""UsageExceeded"",
      ""CreatedDateTime"": ""2017-06-28T05:29:29.083"",
      ""AcknowledgementRequired"": true,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""480017834836"",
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
      ""NotificatioId"": ""c6c44f93-f645-4aff-acb6-8f25a5bb837c"",
      ""Title"": ""Reduce your use now to avoid exceeding your allowance"",
      ""Body"": ""You have 3.5 units remaining for the next 45 minutes."",
      ""Type"": ""ReduceUsage"",
      ""CreatedDateTime"": ""2017-06-28T05:36:16.68"",
      ""AcknowledgementRequired"": true,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""580017834836"",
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
      ""NotificatioId"": ""8338fcbf-c117-4862-862f-043e4aaf53e1"",
      ""Title"": ""Rain expected. Bring your umbrella today to stay dry."",
      ""Body"": ""Take it easy, stay home and watch a movie"",
      ""Type"": ""GeneralAlert"",
      ""CreatedDateTime"": ""2017-06-28T05:37:02.31"",
      ""AcknowledgementRequired"": false,
      ""AcknowledgementDateTime"": null,
      ""Details"": {
        ""ConsumerNumber"": ""80017834836"",
        ""DetectedDateTime"": ""2017-06-29T07:00:00"",
        ""ResolvedDateTime"": null,
        ""EstimatedFixDateTime"": ""2017-06-29T13:00:00"",
        ""LastUpdatedDateTime"": ""2017-06-29T07:00:00"",
        ""Details"": ""Storm damage"",
       ""Address"": ""1 Main st, Broome"",
        ""AccountNumber"": ""422716""
      }
    }
  ],
  ""ContinuationToken"": ""13""
}";

        #region Client Helper Methods

        private NordeVelNotificationClient() : base("Notification", 30000)
        {
        }
        /// <summary>
        /// Registers this device for push: NotificationAuth.Token is sent as PnsHandle along with
        /// the platform and device id. Returns three states: null when no body came back, otherwise
        /// the Success flag from the server's reply. Exceptions from the request or from parsing
        /// are not caught here and reach the caller.
        /// </summary>
        public static async Task<bool?> GetNotificationRegistrationAsync(NotificationAuth notificationAuth)
        {
            var registrationRequest = new DataSyncNotificationRegistrationRequest
            {
                Platform = notificationAuth.Platform,
                PnsHandle = notificationAuth.Token,
                DeviceId = notificationAuth.DeviceId
            };

            // Stays empty unless the callback below completes the post and assigns a body, and the
            // null return depends on that.
            var response = string.Empty;

            await HttpClientHelper.ExecuteAsync(async cancel =>
            {
                response = await _nordeVelNotificationClient.PostAsync("management/register", new JsonContent(registrationRequest));
            });

            // Null and empty bodies both count as no answer, so the caller gets null and no parse
            // is attempted.
            if (!string.IsNullOrEmpty(response))
            {
                var result = JsonConvert.DeserializeObject<DataSyncNotificationRegistrationResponse>(response);

                return result.Success;
            }

            return null;
        }

        /// <summary>
        /// Gets the notification list.
        /// </summary>
        /// <returns>The notification list.</returns>
        public static async Task<DataSyncNotificationHistoryResponse> GetNotificationList()
        {
            // The whole flow runs on a thread-pool task, and the try/catch inside it turns any
            // failure into a logged error and a null result. That covers reading preferences and
            // resolving IAppInfo as well as the request itself.
            return await Task.Run(async () =>
            {
                try
                {
                    // Null when nothing has been stored yet, so the first request goes out without
                    // a token. The key is the enum member's name, which is the same string the
                    // test client uses as its literal key, so both clients share one stored token.
                    string token = Xamarin.Essentials.Preferences.Get(AppDataPersistenceKeys.NotificationContinuationToken.ToString(), null);
                    // DeviceId comes from the IAppInfo service resolved through DependencyService;
                    // any exception while resolving it lands in the catch below.
                    var notificationListRequest = new DataSyncNotificationHistoryRequest { DeviceId = DependencyService.Get<IAppInfo>().DeviceId, ContinuationToken = token };

                    string response = string.Empty;

                    await HttpClientHelper.ExecuteAsync(async cancel =>
                    {
                        response = await _nordeVelNotificationClient.PostAsync("history", new JsonContent(notificationListRequest));
                    });

                    // An empty body returns null without touching the stored token, so the next
                    // call sends the same token again.
                    if (!string.IsNullOrEmpty(response))
                    {
                        var result = JsonConvert.DeserializeObject<DataSyncNotificationHistoryResponse>(response);

                        if (result != null)
                        {
                            // Written only after the body parsed to a non-null object, and it
                            // replaces the previous token; for example, a reply whose
                            // ContinuationToken is "abc" makes the next call send "abc".
                            Xamarin.Essentials.Preferences.Set(AppDataPersistenceKeys.NotificationContinuationToken.ToString(), result.ContinuationToken);
                        }

                        // Can still be null when the body deserializes to nothing, such as the
                        // literal JSON null, and in that case the token was not updated.
                        return result;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    // Only the message and stack trace are logged, and the caller then gets null,
                    // the same as for an empty reply, so it cannot tell the two cases apart.
                    Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                }
                return null;
            });
        }

        /// <summary>
        /// Sets the notification settings.
        /// </summary>
        /// <returns>true if success </returns>
        /// <param name="settings">request parameters.</param>
        public static async Task<bool> SetNotificationSettings(DataSyncNotificationSettingsRequest settings)
        {
            // Starts false, so the exception path falls through to a false return.
            bool result = false;
            try
            {
                string answer = string.Empty;
                await HttpClientHelper.ExecuteAsync(async cancel =>
                {
                    answer = await _nordeVelNotificationClient.PostAsync("config", new JsonContent(settings));
                });
                // An empty body counts as failure and is not logged.
                if (string.IsNullOrEmpty(answer))
                {
                    return false;
                }

                // A parsed reply with Success false is logged together with the NotificationType
                // that was being set and the server's ErrorMessage.
                var response = JsonConvert.DeserializeObject<DataSyncPutResponse>(answer);
                if (!response.Success)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "Error sending notification settings(" + settings.NotificationType + ")", response.ErrorMessage);
                    return false;
                }
                // Reached only when the server reported Success; this is the only path that
                // returns true.
                result = true;
            }
            catch (Exception ex)
            {
                // Catches failures in the request, in deserialization, and in reading Success when
                // the body parsed to null, such as a body of "null"; in all of these the method
                // returns false.
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Acknowledges the message.
        /// </summary>
        /// <returns>The acknowledge response, or <c>null</c> if there was no answer.</returns>
        /// <param name="notificationId">Notification identifier.</param>
        public static async Task<DataSyncNotificationAcknowledgeResponse> AcknowledgeNotification(string notificationId)
        {
			// Returns the parsed acknowledgement, or null when the body is empty. Unlike the
			// history and settings calls, this method does not catch exceptions, so they reach the
			// caller.
			var notificationAcknowledgeRequest = new DataSyncNotificationAcknowledgeRequest
			{
				NotificationId = notificationId,
			};

			string stringResponse = string.Empty;

			await HttpClientHelper.ExecuteAsync(async cancel =>
			{
				// Sends only the notification id, to the acknowledge endpoint under the same
				// management/ prefix that registration uses.
				stringResponse = await _nordeVelNotificationClient.PostAsync("management/acknowledge", new JsonContent(notificationAcknowledgeRequest));
			});

			if (!string.IsNullOrEmpty(stringResponse))
			{
				return JsonConvert.DeserializeObject<DataSyncNotificationAcknowledgeResponse>(stringResponse);
			}

			return null;
        }

        #endregion
	}
}
