/*
 * Runs the app's login, logout and single-request server calls (statement PDFs, usage downloads,
 * user feedback) through one shared instance. Initialise must run before Login or Logout, because
 * both use the authentication service it stores. The PDF, usage and feedback calls log any
 * exception and return normally; the first two then return null. Logout clears session data off
 * the UI thread, then tells navigation and subscribers on the main thread.
 */
using System.Threading.Tasks;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;
using BralaVik.Helpers;

namespace BralaVik.Services
{
    public class DataSyncService
    {
        public const string LoginDataSetLoadedMessage = "LoginDataSetLoadedMessage";

        private IAuthenticationService _authenticationService;

        private static DataSyncService _instance;

        public static DataSyncService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DataSyncService();
            }

            return _instance;
        }

        /// <summary>
        /// Also creates the notification service singleton as a side effect of fetching it.
        /// </summary>
        public void Initialise(IAuthenticationService authenticationService)
        {
            // Have to create the notification service object here...
            NotificationService.GetInstance();
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// Runs the request on a thread-pool thread and returns null, not an exception, when it
        /// fails, so callers must check for null.
        /// </summary>
        public async Task<DataSyncStatementPdfResponse> GetStatementPdfAsync(long statementId)
        {
            return await Task.Run(async() =>
            {
                DataSyncStatementPdfResponse result = null;

                try
                {
                    result = await NordeVelBillingClient.GetStatementPdfAsync(statementId);


                }
                catch (System.Exception stantementPdfEX)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, stantementPdfEX.Message, stantementPdfEX.StackTrace);
                }

                return result;
            });
        }
        /// <summary>
        /// Same pattern as GetStatementPdfAsync: a failed download is logged and yields null.
        /// </summary>
        public async Task<DataSyncDownloadMyUsageResponse> DownloadMyUsageResponseAsync(string accountNumber, string consumerNumber, System.DateTime startDate, System.DateTime endDate)
        {
            return await Task.Run(async () =>
            {
                DataSyncDownloadMyUsageResponse downloadMyUsageResponse = null;

                try
                {
                    downloadMyUsageResponse = await NordeVelUsageClient.DownloadMyUsageAsync(accountNumber, consumerNumber, startDate, endDate);
                }
                catch (System.Exception downloadMyUsageResponseEX)
                {
                    Logging.GetInstance().Log(Logging.Level.Error, downloadMyUsageResponseEX.Message, downloadMyUsageResponseEX.StackTrace);
                }

                return downloadMyUsageResponse;
            });
        }
        /// <summary>
        /// Sends the platform device ID with the credentials; authentication errors reach the
        /// caller, unlike the other calls here.
        /// </summary>
        public async Task<LoginResult> Login(string login, string password)
        {
            var appInfo = DependencyService.Get<IAppInfo>();
            return await _authenticationService.LoginAsync(appInfo.DeviceId, login, password);
        } 

        /// <summary>
        /// Pending HTTP requests are cancelled before the server logout, then session and stored
        /// user data are cleared; unregister also removes the saved credentials.
        /// </summary>
        public async Task Logout(bool unregister = false)
        {
            try
            {
                await Task.Run(async () =>
                {
                    await HttpClientHelper.CancelAll();

                    await _authenticationService.LogoutAsync();

                    SessionInfo.Clear();

                    DataRepositoryService.UserRepository.LogoutUser();
                    if (unregister)
                    {
                        LocalSettings.Credentials = null;
                    }
                });

                // The navigation reset and the UserLoggedOutMessage run only after the background
                // steps finish; if any of them throws, the catch below logs it and this step is
                // skipped.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    var nav = DependencyInjectionManager.Resolve<INavigationService>();
                    await nav.OnLogout();
                    MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
                }); 
            }
            catch (System.Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Fatal, "Can't logout", ex.Message);
            }
        }

        /// <summary>
        /// Failures are logged and not rethrown, so callers cannot tell whether the feedback was
        /// sent.
        /// </summary>
        public async Task SendUserFeedbackAsync(DataSyncUserFeedbackRequest userFeedback)
        {
            try
            {
                await NordeVelAnalyticsClient.SendUserFeedbackAsync(userFeedback);
            }
            catch (System.Exception sendUserFeedbackEX)
            {
                Logging.GetInstance().Log(Logging.Level.Error, sendUserFeedbackEX.Message, sendUserFeedbackEX.StackTrace);
            }
        }
    }
}
