/*
 * Exposes the host's account, login, configuration, tracker and help endpoints as static async
 * methods that all share one private client instance. Each call builds a request object where one
 * is needed and posts it as JSON to a relative route through HttpClientHelper.ExecuteAsync. The
 * response text is captured in a local variable from inside the delegate and then deserialized
 * with Newtonsoft.Json into the matching response type. For most methods an empty response becomes
 * null or false, while the outage tips call returns a built-in set instead. No call order is
 * enforced here, and each method stands on its own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.RestClient.Clients
{
    /// <summary>
    /// Only the private constructor can create an instance, so callers reach the endpoints solely
    /// through the static methods. All of those methods go through the single
    /// _nordeVelInitialisingClient field.
    /// </summary>
    public class NordeVelInitialisingClient : HPBaseClient
    {
        /// <summary>
        /// Create a new instance of the <see cref="NordeVelInitialisingClient" /> class.
        /// </summary>
        private NordeVelInitialisingClient()
            : base("", 30000)
        {
            // LocalSettings.ServerUrl is read once, when the static field below is initialised,
            // and no method in this class reads it again.
            HttpClient.BaseAddress = new System.Uri(LocalSettings.ServerUrl);
        }

        /// <summary>
        /// Every static method shares this one instance, so all requests here use the same
        /// HttpClient and base address. It is created when the type is initialised, before any
        /// static method uses it.
        /// </summary>
        private static NordeVelInitialisingClient _nordeVelInitialisingClient = new NordeVelInitialisingClient();

        public static async Task<DataSyncAccountVerifyResponse?> VerifyAccount(string accountNumber)
        {
            var requestParameter = new DataSyncAccountVerifyRequest()
            {
                AccountNumber = accountNumber
            };

            // Starts empty so that if the delegate never assigns it, the check below skips
            // deserialization and the method returns null.
            string restStringResponse = string.Empty;
            // The lambda assigns the outer variable rather than returning a value, which is how
            // the response text gets out of ExecuteAsync. The same pattern repeats in every method
            // below except InitPostAsyncJObject.
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { restStringResponse = await _nordeVelInitialisingClient.PostAsync("auth/accountverify", new JsonContent(requestParameter), false, false); });
            if (!string.IsNullOrEmpty(restStringResponse))
            {
                // Newtonsoft returns null when the body is the JSON literal null, which is why the
                // result is checked before it is returned. A body that is not valid JSON throws,
                // and nothing here catches it.
                var accountResult = JsonConvert.DeserializeObject<DataSyncAccountVerifyResponse>(restStringResponse);
                if (accountResult != null)
                {
                    return accountResult;
                }
            }

            // Reached both for an empty response and for a null deserialization result, so callers
            // cannot tell these two cases apart.
            return null;
        }

        public static async Task<bool> RequestPasscode(string registrationToken, Services.Interfaces.PasscodeType passcodeType, string messagePrefix, string messagePostfix)
        {
            // PasscodeType is sent as the enum member's name via ToString, not as its numeric
            // value, so renaming an enum member changes what the server receives.
            var requestParameter = new DataSyncPasscodeRequest()
            {
                RegistrationToken = registrationToken,
                PasscodeType = passcodeType.ToString(),
                MessagePrefix = messagePrefix,
                MessagePostfix = messagePostfix
            };

            string restStringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { restStringResponse = await _nordeVelInitialisingClient.PostAsync("auth/passcoderequest", new JsonContent(requestParameter), false, false); });
            if (!string.IsNullOrEmpty(restStringResponse))
            {
                var passcodeResult = JsonConvert.DeserializeObject<DataSyncPasscodeResponse>(restStringResponse);
                if (passcodeResult != null)
                {
                    // True only when the parsed response reports Success. An empty or null result
                    // also yields false, the same as a refused request.
                    return passcodeResult.Success;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts the registration token and passcode together with the password. Returns the parsed
        /// response, or null when the body is empty or deserializes to null.
        /// </summary>
        public static async Task<DataSyncAccountAddResponse?> AddAccount(string registrationToken, string passcode, string myAccountPassword)
        {
            var requestParameter = new DataSyncAccountAddRequest()
            {
                RegistrationToken = registrationToken,
                Passcode = passcode,
                MyAccountPassword = myAccountPassword
            };

            string restStringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { restStringResponse = await _nordeVelInitialisingClient.PostAsync("auth/accountadd", new JsonContent(requestParameter), false, false); });
            if (!string.IsNullOrEmpty(restStringResponse))
            {
                var accountResult = JsonConvert.DeserializeObject<DataSyncAccountAddResponse>(restStringResponse);
                if (accountResult != null)
                {
                    return accountResult;
                }
            }

            return null;
        }

        public static async Task<bool> RemoveAccount(string accountNumber)
        {
            var requestParameter = new DataSyncAccountRemoveRequest()
            {
                AccountNumber = accountNumber
            };

            string restStringResponse = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { restStringResponse = await _nordeVelInitialisingClient.PostAsync("auth/accountremove", new JsonContent(requestParameter), false, false); });
            if (!string.IsNullOrEmpty(restStringResponse))
            {
                var removeResult = JsonConvert.DeserializeObject<DataSyncAccountRemoveResponse>(restStringResponse);
                if (removeResult != null)
                {
                    // As in RequestPasscode, the bool is the response's Success flag, and false
                    // also covers an empty body.
                    return removeResult.Success;
                }
            }

            return false;
        }

        public static async Task<string> LoginAsync(string deviceUid, string userLogin, string password)
        {
            DataSyncLoginRequest login = new DataSyncLoginRequest()
            {
                Password = password,
                DeviceUid = deviceUid,
                UserName = userLogin
            };

            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("auth/login", new JsonContent(login), false, false); });
            // Unlike the other calls, the raw response text is returned without deserialization,
            // so parsing is left to the caller. An empty string comes back if no response was
            // captured.
            return response;
        }


        public static async Task LogoutAsync()
        {
            // Posts with no body and discards the response, so the task completes without telling
            // the caller whether the server accepted the logout.
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { await _nordeVelInitialisingClient.PostAsync("auth/logout", null, false, false); });
        }

        public static async Task<DataSyncPersonalDetailsReponse?> GetPersonalDetailsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("auth/personaldetails", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                // Returns the deserialized object directly, so a body of JSON null also yields
                // null through the nullable return type.
                return JsonConvert.DeserializeObject<DataSyncPersonalDetailsReponse>(response);
            }

            return null;
        }

        public static async Task<JObject> InitPostAsyncJObject(string apiName, JObject? content = null, bool anonymous = false)
        {
            // Does not pass through HttpClientHelper.ExecuteAsync as the other methods do. It
            // forwards content and anonymous unchanged, with null and false as their defaults.
            return await _nordeVelInitialisingClient.PostAsyncJObject(apiName, content, anonymous);
        }

        public static async Task<DataSyncConfigurationResponse?> GetConfigurationAsync()
        {
            AppInfo appInfo = AppInfo.GetInstance();

            // Device details come from the AppInfo singleton. DevicePlatform is the Xamarin.Forms
            // Device.RuntimePlatform string, so the server receives the platform name as text.
            var requestData = new DataSyncConfigurationRequest()
            {
                AppVersionName = appInfo.AppVersionName,
                DeviceModel = appInfo.DeviceModel,
                DeviceOSVersion = appInfo.OSVersion,
                DevicePlatform = Device.RuntimePlatform,
                DeviceId = appInfo.DeviceId,
            };


            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("config/get", new JsonContent(requestData), false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<DataSyncConfigurationResponse>(response);
            }

            return null;
        }

        public static async Task<DataSyncTrackerRulesResponse?> GetTrackerRulesAsync()
        {
            // The only method here that catches exceptions. Any exception thrown inside the try,
            // including a deserialization error, is logged at Error level with its message and
            // stack trace and turned into null; in the other methods, deserialization errors are
            // not caught in this class.
            try
            {
                string response = string.Empty;
                await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("tracker/rules", null, false, false); });
                if (!string.IsNullOrEmpty(response))
                {
                    return JsonConvert.DeserializeObject<DataSyncTrackerRulesResponse>(response);
                }

                return null;
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                return null;
            }
        }

        public static async Task<List<DataSyncContactsResponse>?> GetContactsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/contactsex", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                // The body is parsed as a JSON array into a list, so a body holding a single
                // object rather than an array throws here.
                return JsonConvert.DeserializeObject<List<DataSyncContactsResponse>>(response);
            }

            return null;
        }

        public static async Task<List<DataSyncTipsResponse>?> GetTipsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/tips", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncTipsResponse>>(response);
            }

            return null;
        }

        public static async Task<DataSyncAppliancesResponse?> GetAppliancesAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/appliances", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<DataSyncAppliancesResponse>(response);
            }

            return null;
        }

        public static async Task<DataSyncOutageTipsResponse?> GetOutageTipsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/outagetips", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<DataSyncOutageTipsResponse>(response);
            }
            else
            {
                // When no response text is captured, this method does not return null like its
                // siblings. It builds a fixed response in memory, so callers get a non-null object
                // whenever the body is empty.
                return new DataSyncOutageTipsResponse()
                {
                    OutageTips = new List<DataSyncOutageTipsResponse.OutageTip>()
                {
                    new DataSyncOutageTipsResponse.OutageTip()
                    {
                        // Tips link to categories by OutageTipCategoryId: categories "1" and "2"
                        // get two tips each, "3" gets one, and "4" and "5" get none. Within
                        // category "1", tip 3 (Order 1) sorts before tip 1 (Order 2). In category
                        // "2", tips 2 and 5 both have Order 1, so their relative order depends on
                        // how the caller sorts.
                        OutageTipId = 1,
                        OutageTipCategoryId = "1",
                        Order = 2,
                        Title = "Tip 1",
                        Body = "Content 1"
                    },
                    new DataSyncOutageTipsResponse.OutageTip()
                    {
                        OutageTipId = 2,
                        OutageTipCategoryId = "2",
                        Order = 1,
                        Title = "Tip 2",
                        Body = "Content 2"
                    },
                    new DataSyncOutageTipsResponse.OutageTip()
                    {
                        OutageTipId = 3,
                        OutageTipCategoryId = "1",
                        Order = 1,
                        Title = "Tip 1",
                        Body = "Content 1"
                    },
                    new DataSyncOutageTipsResponse.OutageTip()
                    {
                        OutageTipId = 4,
                        OutageTipCategoryId = "3",
                        Order = 1,
                        Title = "Tip 1",
                        Body = "Content 1"
                    },
                    new DataSyncOutageTipsResponse.OutageTip()
                    {
                        OutageTipId = 5,
                        OutageTipCategoryId = "2",
                        Order = 1,
                        Title = "Tip 1",
                        Body = "Content 1"
                    },
                },
                    OutageTipCategories = new List<DataSyncOutageTipsResponse.OutageTipCategory>()
                {
                    new DataSyncOutageTipsResponse.OutageTipCategory()
                    {
                        // Each category carries a MainCategoryKey ("About", "After", "Prepare" or
                        // "During"). Under "About", sorting by Order puts category "2" (Order 1)
                        // before category "1" (Order 2). The three categories with Order 3 each
                        // sit under a different key.
                        Name = "Planned power outages",
                        Order = 2,
                        MainCategoryKey = "About",
                        OutageTipCategoryId = "1"
                    },
                    new DataSyncOutageTipsResponse.OutageTipCategory()
                    {
                        Name = "Why we have power outages",
                        Order = 1,
                        MainCategoryKey = "About",
                        OutageTipCategoryId = "2"
                    },
                    new DataSyncOutageTipsResponse.OutageTipCategory()
                    {
                        Name = "What to do once your power is back on",
                        Order = 3,
                        MainCategoryKey = "After",
                        OutageTipCategoryId = "3"
                    },
                    new DataSyncOutageTipsResponse.OutageTipCategory()
                    {
                        Name = "Extended outages & severe weather events",
                        Order = 3,
                        MainCategoryKey = "Prepare",
                        OutageTipCategoryId = "4"
                    },
                    new DataSyncOutageTipsResponse.OutageTipCategory()
                    {
                        Name = "What to do if your power goes out",
                        Order = 3,
                        MainCategoryKey = "During",
                        OutageTipCategoryId = "5"
                    }
                }
                };
            }
        }

        public static async Task<List<DataSyncEnergyTipsResponse>?> GetEnergyTipsAsync()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/energytips", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<List<DataSyncEnergyTipsResponse>>(response);
            }

            return null;
        }
        public static async Task<List<DataSyncHelpMessageResponse>?> GetHelpMessages()
        {
            string response = string.Empty;
            await HttpClientHelper.ExecuteAsync(async (CancellationToken cancel) => { response = await _nordeVelInitialisingClient.PostAsync("help/stringtable", null, false, false); });
            if (!string.IsNullOrEmpty(response))
            {
                // Parses the help/stringtable body as a JSON array of help messages. Empty text
                // yields null.
                return JsonConvert.DeserializeObject<List<DataSyncHelpMessageResponse>>(response);
            }

            return null;
        }
    }
}
