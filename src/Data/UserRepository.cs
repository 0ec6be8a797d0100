/*
 * Keeps the signed-in user's session as a single encrypted row in the UserSession table and
 * mirrors it to and from SessionInfo.UserInfo. SaveUserLogin copies the in-memory user into a new
 * row, encrypts it and replaces whatever was stored. GetLoggedInUser reads the row back, decrypts
 * it and maps it into a fresh UserInfo. LogoutUser edits the in-memory user and then saves it, so
 * a logged-out row remains.
 */
using BralaVik.Data.Models;
using BralaVik.Models;
using SQLite;
using System;
using System.Linq;

namespace BralaVik.Data
{
    public class UserRepository
    {
        private readonly SQLiteConnectionWithLock _db;

        public UserRepository(SQLiteConnectionWithLock dbConn)
        {
            _db = dbConn;
        }

        public void CreateTable()
        {
            using (_db.Lock())
            {
                _db.CreateTable<UserSession>();
            }
        }

        public void DropTable()
        {
            using (_db.Lock())
            {
                _db.DropTable<UserSession>();
            }
        }

        /// <summary>
        /// Only the mapped copy is encrypted, so SessionInfo.UserInfo keeps plain values. Any
        /// existing row is deleted first to keep the table at one row, because SingleOrDefault
        /// throws if it ever holds more.
        /// </summary>
        public void SaveUserLogin()
        {
            using (_db.Lock())
            {
                var userSession = MapToUserLogin();
                var existsingUserLogin = _db.Query<UserSession>("SELECT * FROM UserSession").SingleOrDefault();
                if (existsingUserLogin != null)
                {
                    _db.DeleteAll<UserSession>();
                }

                userSession.Encrypt();
                _db.Insert(userSession);
            }
        }

        /// <summary>
        /// Needs SessionInfo.UserInfo to be set. Clearing the token and password before saving
        /// means the stored row keeps the user's identity and contact details, with an empty
        /// password and no token.
        /// </summary>
        public void LogoutUser()
        {
            using (_db.Lock())
            {
                _db.DeleteAll<UserSession>();

                SessionInfo.UserInfo.AuthToken = null;
                SessionInfo.UserInfo.IsLoggedOut = true;
                SessionInfo.UserInfo.Password = string.Empty;
                SaveUserLogin();
            }
        }

        public UserInfo GetLoggedInUser()
        {
            using (_db.Lock())
            {
                try
                {
                    // GetTableInfo returns no columns for a missing table. A missing table, a
                    // missing row or any error, such as a failed date parse, yields a new UserInfo
                    // marked logged out.
                    _db.GetTableInfo("UserSession");
                    if (_db.GetTableInfo("UserSession").Count > 0)
                    {
                        var userSession = _db.Query<UserSession>("SELECT * FROM UserSession")
                            .SingleOrDefault();
                        if (userSession != null)
                        {
                            userSession.Decrypt();
                            return MapToCurrentUser(userSession);
                        }
                    }
                    return new UserInfo()
                    {
                        IsLoggedOut = true
                    };
                }
                catch
                {
                    return new UserInfo()
                    {
                        IsLoggedOut = true
                    };
                }
            }
        }

        /// <summary>
        /// Expiration and LoginDateTime are parsed back from the culture-formatted text that
        /// MapToUserLogin wrote with ToString. An empty stored token becomes null, so callers need
        /// only a null check.
        /// </summary>
        private UserInfo MapToCurrentUser(UserSession userSession)
        {
            var user = new UserInfo()
            {
                IsLoggedOut = userSession.IsLoggedOut,
                UseSavedLogin = userSession.UseSavedLogin,
                AuthToken = userSession.AuthToken,
                Expiration = DateTimeOffset.Parse(userSession.Expiration),
                Name = userSession.Name,
                Email = userSession.Email,
                Password = userSession.Password,
                HomePhone = userSession.HomePhone,
                WorkPhone = userSession.WorkPhone,
                MobilePhone = userSession.MobilePhone,
                PreferredName = userSession.PreferredName,
                LoginDateTime = DateTimeOffset.Parse(userSession.LoginDateTime),
                UserLogin = userSession.UserLogin
            };

            user.AuthToken = string.IsNullOrEmpty(user.AuthToken) ? null : user.AuthToken;

            return user;
        }

        private UserSession MapToUserLogin()
        {
            var userSession = new UserSession()
            {
                IsLoggedOut = SessionInfo.UserInfo.IsLoggedOut,
                UseSavedLogin = SessionInfo.UserInfo.UseSavedLogin,
                UserLogin = SessionInfo.UserInfo.UserLogin,
                AuthToken = SessionInfo.UserInfo.AuthToken,
                Name = SessionInfo.UserInfo.Name,
                Email = SessionInfo.UserInfo.Email,
                Password = SessionInfo.UserInfo.Password,
                HomePhone = SessionInfo.UserInfo.HomePhone,
                MobilePhone = SessionInfo.UserInfo.MobilePhone,
                PreferredName = SessionInfo.UserInfo.PreferredName,
                WorkPhone = SessionInfo.UserInfo.WorkPhone,
                LoginDateTime = SessionInfo.UserInfo.LoginDateTime.ToString(),
                Expiration = SessionInfo.UserInfo.Expiration.ToString()
            };
            return userSession;
        }
    }
}
