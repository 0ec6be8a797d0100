/*
 * Session and profile state for the signed-in user: login, auth token, contact details, login and
 * expiry times, the account list and flags about those accounts.
 */
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.ObjectModel;

namespace BralaVik.Models
{
    public class UserInfo
    {
        public string AuthToken { get; set; }
        /// <summary>
        /// Text fields start empty rather than null, and a new instance reads as logged out.
        /// </summary>
        public string UserLogin { get; set; } = string.Empty;
        public bool UseSavedLogin { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string PreferredName { get; set; } = string.Empty;
        public string HomePhone { get; set; } = string.Empty;
        public string WorkPhone { get; set; } = string.Empty;
        public string MobilePhone { get; set; } = string.Empty;
        /// <summary>
        /// Get-only and created at construction, so it is never null; callers change its contents
        /// instead of replacing it.
        /// </summary>
        public ObservableCollection<AccountInfo> AccountInfos { get; } = new ObservableCollection<AccountInfo>();
        public bool IsLoggedOut { get; set; } = true;
        public DateTimeOffset LoginDateTime { get; set; }
        public DateTimeOffset Expiration { get; set; }
        public bool HasMultipleAccounts { get; set; }
        public bool HasMultipleActiveProperties { get; set; }
        public bool HasMilaTro { get; set; }
    }

}
