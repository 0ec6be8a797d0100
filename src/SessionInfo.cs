/*
 * Holds the signed-in user's session in static state: the user, their accounts with balances,
 * statements and properties, and which account and property are primary. LoadAccountInfos rebuilds
 * this from the local repositories and maps each stored account through AutoMapper. It then picks
 * a primary account and property, keeping the previous choice when that still exists and is
 * active. GetPrimaryProperty holds the rule for picking a property and also serves the prepaid and
 * MilaTro checks. SessionLock serialises the rebuild, Clear and the counting helpers, while the
 * derived PrimaryAccount properties read without taking it.
 */
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BralaVik
{
    public static class SessionInfo
    {
        /// <summary>
        /// Taken by Clear, LoadAccountInfos, GetAmountOfProperties and GetPrimaryProperty.
        /// LoadAccountInfos calls GetPrimaryProperty while holding it, which works because a C#
        /// lock is re-entrant on the same thread.
        /// </summary>
        public static object SessionLock = new object();

        /// <summary>
        /// Starts as an empty AccountInfo and is reset to one by Clear, so its AccountNumber stays
        /// empty until LoadAccountInfos picks a real account.
        /// </summary>
        public static AccountInfo PrimaryAccount { get; set; } = new AccountInfo();
        public static PropertyInfo PrimaryPropertyInfo { get; set; }
        public static PropertyInfo ConcessionPropertyInfo { get; set; }
        public static UserInfo UserInfo { get; set; }
        public static Guid InMemoryVersion { get; set; }
        public static bool IsInWarningMode { get; set; } = false;
        public static double CurrentPeakHourUsage { get; set; } = 0;
        public static string CurrentMeterStatus { get; set; } = null;
        public static DateTime? PrepaymentTimeOfLastRefresh;
        public static bool HasPropertyBeenSelected { get; set; } = false;

        public static bool HasLoggedInWithDifferentUser { get; set; } = false;
        /// <summary>
        /// These derived values read PrimaryAccount on every access. Name and number give empty
        /// text for a null field, and the money values give zero when PrimaryAccount or the field
        /// is null.
        /// </summary>
        public static string PrimaryAccountName => PrimaryAccount.AccountName ?? "";
        public static string PrimaryAccountNumber => PrimaryAccount.AccountNumber ?? "";
        public static string PrimaryAccountLocation => PrimaryAccount == null ? "" : PrimaryAccount.Location;
        public static double PrimaryAccountLastBill => PrimaryAccount?.LastBill ?? 0;
        public static DateTime? PrimaryAccountLastBillDate => PrimaryAccount?.LastBillDate;
        public static double PrimaryAccountTotalOwing => PrimaryAccount?.TotalOwing ?? 0;
        public static DateTime? PrimaryAccountEarliestOverdueDate => PrimaryAccount?.EarliestOverdueDate;
        public static double PrimaryAccountOverdue => PrimaryAccount?.Overdue ?? 0;

        public static bool IsAnonymous { get; set; } = false;

        public static IScreenshotManager ScreenshotManager { get; set; }

        public static ImageSource ScreenImage { get; set; }


        /// <summary>
        /// Searches every account's properties on the UI thread for a ConsumerNumber equal to nmi
        /// and returns that property's Location, or nmi itself when nothing matches. The break
        /// leaves only the inner loop, so a match in a later account replaces an earlier one. Any
        /// exception is logged, and whatever was found so far is returned.
        /// </summary>
        public static async Task<string> GetLocationByNMI(string nmi)
        {
            string location = nmi;
            try
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    foreach (AccountInfo account in UserInfo.AccountInfos)
                    {
                        foreach (BralaVik.RestClient.HostApiData.AccountProperty property in account.Properties)
                        {
                            if (property.ConsumerNumber == nmi)
                            {
                                location = property.Location;
                                break;
                            }
                        }
                    }
                });
            }
            catch
            {
                Logging.GetInstance().Log(Logging.Level.Error, "ConsumerNumber found no match to address in local db", "");
            }
            return location;
        }

        /// <summary>
        /// Drops the primary property and account but leaves UserInfo and ConcessionPropertyInfo as
        /// they are.
        /// </summary>
        public static void Clear()
        {
            lock (SessionLock)
            {
                PrimaryPropertyInfo = null;
                PrimaryAccount = new AccountInfo();
            }
        }

        /// <summary>
        /// Reads the logged-in user, accounts, arrangements, statements, balances and delivery
        /// channels from the repositories and rebuilds the account list and the primary selection.
        /// It writes nothing back to storage.
        /// </summary>
        public static void LoadAccountInfos()
        {
            lock (SessionLock)
            {
                // After a user switch the remembered property belongs to someone else, so it is
                // dropped and the selection below starts afresh. The flag is reset so this happens
                // only once per switch.
                if(HasLoggedInWithDifferentUser)
                {
                    HasLoggedInWithDifferentUser = false;
                    PrimaryPropertyInfo = null;
                }
                
                CurrentMeterStatus = null;

                //24 months of statements for milatro plan
                var twoYearsAgo = DateTime.Now.AddMonths(-24);

                // UserInfo is reloaded on every call, and each mapped account is appended to its
                // AccountInfos.
                UserInfo = DataRepositoryService.UserRepository.GetLoggedInUser();

                var accounts = DataRepositoryService.AccountRepository.GetList().ToList();
                var arrangements = DataRepositoryService.PaymentArrangementRepository.GetList().ToList();

                var totalPropertyCount = 0;

                foreach (var account in accounts)
                {
                    var accountInfo = AutoMapperConfig.Mapper.Map<AccountInfo>(account);

                    var accountNumber = account.AccountNumber;
                    var lastStatement = DataRepositoryService.StatementRepository.GetLastStatement(accountNumber);
                    var billingBalance = DataRepositoryService.BillingBalanceRepository.GetBalance(accountNumber);

                    // Without a stored balance, owing and overdue are zero and the overdue date is
                    // null.
                    accountInfo.TotalOwing = billingBalance?.Balance ?? 0.0;
                    accountInfo.Overdue = billingBalance?.OverdueAmount ?? 0.0;
                    accountInfo.EarliestOverdueDate = billingBalance?.EarliestOverdueDate;

                    if (lastStatement != null)
                    {
                        accountInfo.LastBill = lastStatement.CloseBalance;
                        accountInfo.LastBillDate = lastStatement.StatementDate;
                        accountInfo.StatementDueDate = lastStatement.DueDate;
                    }
                    else
                    {
                        // Without any statement, the dates become DateTime.MinValue, not null.
                        accountInfo.LastBill = 0.0;
                        accountInfo.LastBillDate = DateTime.MinValue;
                        accountInfo.StatementDueDate = DateTime.MinValue;
                    }

                    var deliveryChannel = DataRepositoryService.AccountDeliveryChannelRepository.GetDeliveryChannel(account.CurrentDeliveryChannelId);
                    
                    if(deliveryChannel != null)
                    {
                        accountInfo.DeliveryAddress = deliveryChannel.Address;
                        accountInfo.DeliveryChannelType = deliveryChannel.Channel;
                    }
                    else
                    {
                        // Both delivery fields fall back to the NotSetYet text when the account's
                        // delivery channel id finds no stored channel.
                        accountInfo.DeliveryAddress = Constants.NotSetYet;
                        accountInfo.DeliveryChannelType = Constants.NotSetYet;
                    }

                    // Arrangements are loaded once above and filtered here per account, which
                    // saves a repository query for each account.
                    accountInfo.PaymentArrangements = arrangements.Where(pa => pa.AccountNumber == accountInfo.AccountNumber).ToList();

                    var oldestStatement = DataRepositoryService.StatementRepository.GetOldestStatement(accountInfo.AccountNumber, twoYearsAgo);
                    // Holds the statements limited by twoYearsAgo, the 24-month window computed
                    // before the loop.
                    accountInfo.StatementList = DataRepositoryService.StatementRepository.GetList(accountInfo.AccountNumber, twoYearsAgo).ToList();

                    accountInfo.CurrentBillingAddress = accountInfo.DeliveryAddress;
                    accountInfo.CurrentBillingChannelType = accountInfo.DeliveryChannelType;

                    // Properties come only from the stored JSON; with empty JSON the list stays as
                    // the mapping left it.
                    if (!string.IsNullOrEmpty(account.PropertiesJson))
                        accountInfo.Properties = Newtonsoft.Json.JsonConvert.DeserializeObject<List<BralaVik.RestClient.HostApiData.AccountProperty>>(account.PropertiesJson);

                    UserInfo.AccountInfos.Add(accountInfo);

                    // Counts active properties across all accounts. Account A with one active
                    // property and account B with one active and one inactive give 2, so
                    // HasMultipleActiveProperties becomes true.
                    foreach (var prop in accountInfo.Properties)
                    {
                        if (prop.IsActive)
                            totalPropertyCount++;
                    }
                }

                if (UserInfo.AccountInfos.Count > 0)
                {
                    // Index into UserInfo.AccountInfos of the account chosen as primary; the
                    // searches below advance it once for each account they pass.
                    int primaryAccountPos = 0;
                    var foundProperty = false;

                    UserInfo.HasMultipleActiveProperties = totalPropertyCount > 1;
                    UserInfo.HasMultipleAccounts = UserInfo.AccountInfos.Count > 1;
                    UserInfo.HasMilaTro = UserInfo.HasMilaTroPlan();

                    // if there's a known current property, map it back to its account name and property
                    if (PrimaryPropertyInfo != null)
                    {
                        foundProperty = false;
                        // Looks for the remembered consumer number among active properties only.
                        // On a match the property is mapped again from fresh data, so its values
                        // reflect this load.
                        foreach (var account in UserInfo.AccountInfos)
                        {
                            foreach (var property in account.Properties)
                            {
                                if (property.ConsumerNumber == PrimaryPropertyInfo.ConsumerNumber && property.IsActive)
                                {
                                    var propInfo = AutoMapperConfig.Mapper.Map<BralaVik.Models.PropertyInfo>(property);
                                    // primaryAccountPos has not yet moved past the current
                                    // account, so this is the matched property's own account
                                    // number.
                                    propInfo.AccountNumber = UserInfo.AccountInfos[primaryAccountPos].AccountNumber;
                                    PrimaryPropertyInfo = propInfo;

                                    foundProperty = true;
                                    break;
                                }
                            }
                            if (foundProperty)
                                break;

                            primaryAccountPos++;
                        }

                        if (!foundProperty)
                        {
                            // A remembered property that is gone or inactive is forgotten, and the
                            // fallback below runs.
                            PrimaryPropertyInfo = null;
                            primaryAccountPos = 0;
                        }
                    }

                    // Picks the first account that has any active property. For accounts [A: none
                    // active, B: one active] the index ends at 1, and with no active property
                    // anywhere it returns to 0.
                    if (PrimaryPropertyInfo == null)
                    {
                        foreach (var account in UserInfo.AccountInfos)
                        {
                            foreach (var property in account.Properties)
                            {
                                if (property.IsActive)
                                {
                                    foundProperty = true;
                                    break;
                                }
                            }
                            if (foundProperty)
                                break;

                            primaryAccountPos++;
                        }

                        if (!foundProperty)
                            primaryAccountPos = 0;
                    }

                    // Reset on every load, then set from the first property of the chosen account
                    // whose ConcessionCards is non-null, even if that property is inactive.
                    ConcessionPropertyInfo = null;

                    //First check if the current account has a concession card property attached

                    foreach (var prop in UserInfo.AccountInfos[primaryAccountPos].Properties)
                    {
                        if (prop.ConcessionCards != null)
                        {
                            ConcessionPropertyInfo = AutoMapperConfig.Mapper.Map<BralaVik.Models.PropertyInfo>(prop);
                            break;
                        }
                    }

                    // When here, we need to find an old account number, user has just upgraded
                    if (PrimaryPropertyInfo == null)
                    {
                        // Reached only when no remembered property survived; GetPrimaryProperty
                        // picks within the chosen account. An account without properties gets a
                        // blank PropertyInfo, so PrimaryPropertyInfo is non-null after a
                        // successful load.
                        var prop = SessionInfo.GetPrimaryProperty(UserInfo.AccountInfos[primaryAccountPos]?.Properties);

                        if (prop != null)
                        {
                            var propInfo = AutoMapperConfig.Mapper.Map<BralaVik.Models.PropertyInfo>(prop);
                            propInfo.AccountNumber = UserInfo.AccountInfos[primaryAccountPos].AccountNumber;

                            PrimaryPropertyInfo = propInfo;
                        }
                        else
                            PrimaryPropertyInfo = new Models.PropertyInfo();
                    }

                    // A previously chosen account is kept if its number is still among the loaded
                    // accounts. Otherwise, or on the first load, the account at primaryAccountPos
                    // is used.
                    if (string.IsNullOrEmpty(PrimaryAccount.AccountNumber))
                        PrimaryAccount = UserInfo.AccountInfos[primaryAccountPos];
                    else
                    {
                        PrimaryAccount = UserInfo.AccountInfos.FirstOrDefault(ai => ai.AccountNumber == PrimaryAccountNumber);

                        if (PrimaryAccount == null)
                            PrimaryAccount = UserInfo.AccountInfos[primaryAccountPos];
                    }
                }
                else
                {
                    //no accounts available, log out, get it (might be during creation)
                    DataSyncService.GetInstance().Logout(true);
                    // With no accounts the session is logged out, local tables are rebuilt and the
                    // failure is logged. No primary selection is made.
                    DataRepositoryService.BuildNewTables();

                    Logging.GetInstance().Log(Logging.Level.Fatal, "No data available for this login. Try again or use different login");
                    return;
                }
            }
        }

        /// <summary>
        /// Reads IsPrePaid from the property that GetPrimaryProperty picks, after mapping it to a
        /// PropertyInfo, and returns false when the account has no properties. It takes no
        /// SessionLock of its own, though GetPrimaryProperty does.
        /// </summary>
        public static bool IsOnPrePaidMeter(AccountInfo account)
        {
            var prePaid = false;
            var property = SessionInfo.GetPrimaryProperty(account.Properties);

            if(property != null)
            {
                prePaid = AutoMapperConfig.Mapper.Map<BralaVik.Models.PropertyInfo>(property).IsPrePaid;
            }
            return prePaid;
        }

        /// <summary>
        /// Uses the same selection as IsOnPrePaidMeter but reads IsMilaTro from the mapped
        /// PropertyInfo.
        /// </summary>
        public static bool IsOnMilaTro(AccountInfo account)
        {
            var milaTro = false;
            var property = SessionInfo.GetPrimaryProperty(account.Properties);

            if (property != null)
            {
                milaTro = AutoMapperConfig.Mapper.Map<BralaVik.Models.PropertyInfo>(property).IsMilaTro;
            }
            return milaTro;
        }

        /// <summary>
        /// Counts every property of every account, inactive ones included, unlike the active-only
        /// count in LoadAccountInfos.
        /// </summary>
        public static int GetAmountOfProperties()
        {
            lock (SessionLock)
            {
                var propCount = 0;
                foreach (var account in UserInfo.AccountInfos)
                {
                    propCount += account.Properties.Count;
                }
                return propCount;
            }
        }

        /// <summary>
        /// Picks an active MilaTro property first, then any active property, and falls back to the
        /// first entry when none is active. Returns null, after logging, for a null or empty list;
        /// the logged count is -1 for null.
        /// </summary>
        public static BralaVik.RestClient.HostApiData.AccountProperty GetPrimaryProperty(List<BralaVik.RestClient.HostApiData.AccountProperty> properties)
        {
            lock (SessionLock)
            {
                if (properties == null || properties.Count == 0)
                {
                    var c = properties == null ? -1 : properties.Count;
                    Logging.GetInstance().Log(Logging.Level.Error, $"no properties to get primary property. Count = {c}");
                    return null;                    
                }

                // The default when neither pass finds an active property.
                var checkedProperty = properties[0];
                var stopChecking = false;

                //we will first have a look for an active MilaTro property

                foreach (var property in properties)
                {
                    if (property.IsMilaTro && property.IsActive)
                    {
                        checkedProperty = property;
                        stopChecking = true;
                        break;
                    }
                }

                // For [inactive MilaTro, active plain, active MilaTro] the first pass returns the
                // third entry. For [inactive, active] the second pass returns the second entry,
                // and for [inactive, inactive] the first entry stays.
                if (!stopChecking)
                {
                    foreach (var property in properties)
                    {
                        if (property.IsActive)
                        {
                            checkedProperty = property;
                            break;
                        }
                    }
                }

                return checkedProperty;
            }
        }

        /// <summary>
        /// Starts at HomeTab and is a plain public field, not guarded by SessionLock.
        /// </summary>
        public static BralaVik.RestClient.HostApiData.NavPageNames CurrentNavigationJourney = BralaVik.RestClient.HostApiData.NavPageNames.HomeTab;
    }
}
