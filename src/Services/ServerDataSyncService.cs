/*
 * Base for the services that pull server data into the local repository. SyncData checks the busy
 * flag, network access and login state, then calls the subclass's GetDataAsync through
 * GetDataWithRetry, either awaiting it or starting it on the thread pool. Subclasses report fresh
 * data with NotifyForNewData, which broadcasts NewServerDataReceivedMessage through
 * MessagingCenter along with the account number it was given.
 */
using System;
using System.Threading.Tasks;
using BralaVik.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public abstract class ServerDataSyncService
    {
        #region Fields

        public const string NewServerDataReceivedMessage = "NewServerDataReceivedMessage";
        private bool _isBusy;

        private bool _syncOnLogin;

        #endregion

        #region Properties

        public TimeSpan RequestedExpiry { get; set; }

        #endregion

        #region Constructors

        protected ServerDataSyncService(TimeSpan requestExpiry, bool syncOnLogin)
        {
            _syncOnLogin = syncOnLogin;
            RequestedExpiry = requestExpiry;
        }

        #endregion

        #region Public

        public async Task<ServerRequestErrorCode> ForceSyncData()
        {
            return await SyncData(true, true);
        }

        /// <summary>
        /// Sends a null account number, which subscribers can tell apart from the empty string that
        /// NotifyForNewData uses by default.
        /// </summary>
        public void NewLocalData() { NotifyForNewData(null); }

        public async Task<ServerRequestErrorCode> SyncData(bool force = false, bool synchronous = false)
        {
            if (_isBusy)
            {
                return ServerRequestErrorCode.Busy;
            }

            // Any access level other than full internet, such as local-only or constrained,
            // returns NoInternet.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return ServerRequestErrorCode.NoInternet;
            }

            ServerRequestErrorCode returnStatus = ServerRequestErrorCode.Ok;

            // The condition reduces to "not (logged out and syncOnLogin)". A service built with
            // syncOnLogin true returns LoggedOutOnly while no user is logged in, and one built
            // with false syncs either way.
            if ((SessionInfo.UserInfo.IsLoggedOut && !_syncOnLogin) ||
                !SessionInfo.UserInfo.IsLoggedOut)
            {
                // While a synchronous fetch is being awaited, another SyncData call on the same
                // instance returns Busy.
                _isBusy = true;

                if (synchronous)
                {
                    returnStatus = await GetDataWithRetry(force, synchronous);
                }
                else
                {
                    // ReSharper disable once UnusedVariable
                    var tasksUpdate = Task.Run(() => GetDataWithRetry(force, false));
                }
            }
            else
            {
                returnStatus = ServerRequestErrorCode.LoggedOutOnly;
            }


            _isBusy = false;

            return returnStatus;
        }

        #endregion

        #region Private

        /// <summary>
        /// Calls GetDataAsync once, and any exception it throws is logged and turned into
        /// GeneralError.
        /// </summary>
        private async Task<ServerRequestErrorCode> GetDataWithRetry(bool force, bool synchronous)
        {
            try
            {
                return await GetDataAsync(force, synchronous);
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
                return ServerRequestErrorCode.GeneralError;
            }
        }

        #endregion

        #region Data Sync/Messaging

        protected abstract Task<ServerRequestErrorCode> GetDataAsync(bool force, bool synchronous);

        protected void NotifyForNewData(string accountNumber = "")
        {
            var notifyContent = new ServerMessageParameter
            {
                AccountNumber = accountNumber
            };

            MessagingCenter.Send(this, NewServerDataReceivedMessage, notifyContent);
        }

        public class ServerMessageParameter
        {
            public string AccountNumber;
        }

        #endregion
    }
}
