using System;
using System.Threading.Tasks;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Actions
{
    public static class LoginAction
    {
        /// <summary>
        /// Signs in with the given details, makes them the session's identity and loads the data a
        /// signed-in session needs. alreadySignedIn is true when the caller has just signed in with
        /// these details (PIN setup after login or registration), so only the identity and the data
        /// load remain. Returns false when offline, when the server gives no answer or when the
        /// data load fails (that path logs out). Details the server refuses throw
        /// "Credentials mismatch".
        /// </summary>
        public static async Task<bool> SetIdentityAndLoadEssentialData(string user, string pwd, bool alreadySignedIn)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            if (!alreadySignedIn)
            {
                var result = await DataSyncService.GetInstance().Login(user, pwd);
                if (result == LoginResult.UnknownError)
                {
                    return false;
                }
                if (result != LoginResult.Successful)
                {
                    throw new Exception("Credentials mismatch");
                }
            }

            if (SessionInfo.UserInfo.AuthToken == null)
            {
                return false;
            }

            SessionInfo.UserInfo.UserLogin = user;
            SessionInfo.UserInfo.Password = pwd;
            SessionInfo.UserInfo.IsLoggedOut = false;

            // On a failed step LoadLoginData logs out and alerts, which leaves IsLoggedOut set.
            await DataSyncServiceManager.GetInstance().LoadLoginData();
            if (SessionInfo.UserInfo.IsLoggedOut)
            {
                return false;
            }

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                var nav = DependencyInjectionManager.Resolve<INavigationService>();
                await nav.OnLogin();
                MessagingCenter.Send<object>("UserLoggedInMessage", "UserLoggedInMessage");
            });
            return true;
        }
    }
}
