/*
 * Handles signing in and out against the server and keeps the shared SessionInfo.UserInfo state in
 * step with the outcome. LoginAsync records the login name in a field, sends the credentials, and
 * parses the JSON reply. It then hands the reply to UpdateUser, which reads that same field,
 * stores the token on success, or picks a failure result and shows an alert. LogoutAsync asks the
 * server to end the session only when online and not already mid-logout. Whatever happens on the
 * server, it clears the local token and the property selection.
 */
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using System;
using System.Threading.Tasks;
using BralaVik.Services.Interfaces;
using BralaVik.RestClient.Clients;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BralaVik.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Set by LoginAsync and read later by UpdateUser, so a login must set it before UpdateUser
        /// runs.
        /// </summary>
        string _currentUserLogin;
        /// <summary>
        /// Stops a second LogoutAsync from calling the server while an earlier call is still
        /// awaiting it; it is cleared again at the end of every call.
        /// </summary>
        bool _isAlreadyLoggingOut;

        public async Task LogoutAsync()
        {
            if (!SessionInfo.UserInfo.IsLoggedOut) // Do we still have a session
            {
                // Call Api to logout
                if (Connectivity.NetworkAccess == NetworkAccess.Internet && !_isAlreadyLoggingOut)
                {
                    // Set before the await so that a call arriving during the server round trip
                    // skips the server request.
                    _isAlreadyLoggingOut = true;
                    try
                    {
                        await NordeVelInitialisingClient.LogoutAsync();
                    }
                    catch (Exception ex)
                    {
                        // A failed server logout is only logged, so the local session below is
                        // still ended.
                        Logging.GetInstance().Log(Logging.Level.Fatal, $"Server logout failed: {ex.Message}");
                    }
                }

                SessionInfo.UserInfo.IsLoggedOut = true;
            }

            // These resets run even when the session was already marked logged out, so repeated
            // calls leave the same cleared state.
            SessionInfo.UserInfo.AuthToken = null;
            SessionInfo.HasPropertyBeenSelected = false;
            _isAlreadyLoggingOut = false;
        }

        public async Task<LoginResult> LoginAsync(string deviceUid, string userLogin, string password)
        {
            var result = LoginResult.UnknownError;
            _currentUserLogin = userLogin;
            
            // A null reply skips all parsing and wiping, so the method returns UnknownError.
            var response = await NordeVelInitialisingClient.LoginAsync(deviceUid, userLogin, password);

            if(response != null)
            {
                var loginResponse = JsonConvert.DeserializeObject<DataSyncLoginResponse>(response);

                // This compares against the previous user's login before UpdateUser overwrites
                // UserLogin; reversing the order would mean the tables are never wiped. A
                // different user triggers the wipe even if the reply below fails to parse.
                if (_currentUserLogin != SessionInfo.UserInfo.UserLogin)
                {
                    await DataRepositoryService.WipeLoginTables();
                }
                
                if (loginResponse != null)
                {
                    result = await UpdateUser(loginResponse);                    
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, "Can't login, empty data from server");
                }
            }
            
            return result;
        }

        /// <summary>
        /// Turns the parsed reply into a LoginResult. On failure it also shows the matching alert
        /// through the pop-up service.
        /// </summary>
        private async Task<LoginResult> UpdateUser(DataSyncLoginResponse loginResponse)
        {
            var result = LoginResult.UnknownError;
			var dialogService = DependencyInjectionManager.Resolve<IPopUpService>();

            if (loginResponse.Success)
            {
                SessionInfo.UserInfo.AuthToken = loginResponse.Token;
                SessionInfo.UserInfo.LoginDateTime = DateTime.Now;
                SessionInfo.UserInfo.UserLogin = _currentUserLogin;

                result = LoginResult.Successful;
            }
            else
            {
                SessionInfo.UserInfo.AuthToken = null;

                // A positive MaxAttempts means the server tracks attempts. For example, with
                // MaxAttempts 3, attempt 1 gets the plain retry alert, attempt 2 gets the lockout
                // warning, and attempt 3 or more gives LoginAttemptExceeded.
                if (loginResponse.MaxAttempts > 0)
                {
                    if(loginResponse.NumOfCurrentAttempts == 1)
                    {
                        result = LoginResult.LoginFailedTryAgain;
                        await dialogService.Alert(
                            "Oops! The email or password you entered is incorrect.\n\nPlease try again",
                            "Ok");
                    }
                    else if (loginResponse.NumOfCurrentAttempts < loginResponse.MaxAttempts)
                    {
						// The user has failed to login again and should be warned
                        // that they will be locked out if they get it wrong again.
                        result = LoginResult.LoginFailedTryAgain;
						await dialogService.Alert(
							$"Sorry, we don’t recognise the details you entered.\n" +
							$"To keep your account secure, your access will be locked for {loginResponse.RemainingTimeUntilNextRetry?.Minutes} minutes if this happens again",
							"Ok");
					}
                    else
                    {
                        // The user has exceeded the maximum login attempts.
                        result = LoginResult.LoginAttemptExceeded;

                        // Show the user a message

                        await dialogService.Alert(
                            $"An invalid email or password was entered.\n\n" +
                            $"Please try again in {loginResponse.RemainingTimeUntilNextRetry?.Minutes} minutes or select Password reset if you have forgotten your log in details.",
                            "Ok");
                    }
				}
                else
                {
					// The user is using an older build so has been denied access. Warn them to wait 
					result = LoginResult.LoginFailedOldStyle;

                    // Used when MaxAttempts is zero or less.
                    var message =
						"Invalid email or password detials\n\n" +
						"If you have just setup My Account or reset your password, please wait 15 minutes before trying again";
				
					await dialogService.Alert(message, "Ok");
                }
               
            }

            return result;

        }

    }
}
