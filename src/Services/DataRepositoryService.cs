/*
 * Turns data-sync responses from the host API into local model objects, stores them through
 * SQLite-backed repositories, and creates, drops and resets the tables those repositories use.
 * BuildNewTables runs DropAllTables and then CreateAllTables. WipeLoginTables empties the per-user
 * tables and clears stored preference keys. Each repository property returns a new repository
 * built over the connection from SQLiteDataRepository, so no repository instance is shared between
 * calls. Most Save methods follow one pattern: skip on null input, map each response item to a
 * model, pass the list to the repository inside a try block that logs failures at Fatal level, and
 * sometimes reload an in-memory cache in ConfigInfo or SessionInfo. The tables must exist before
 * any Save method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BralaVik.Data;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using Xamarin.Essentials;
using PaymentReceipt = BralaVik.Data.Models.PaymentReceipt;
using TrackerRule = BralaVik.RestClient.HostApiData.TrackerRule;
namespace BralaVik.Services
{
    /// <summary>
    /// Holds no instance state. Everything it keeps lives in the database tables, in Preferences,
    /// in App.Current.Properties or in the static caches ConfigInfo, SessionInfo and LocalSettings.
    /// </summary>
    public static class DataRepositoryService
    {
        /// <summary>
        /// Rebuilds the whole schema. Each drop has finished before any create starts, because each
        /// step is awaited in turn. Any data left in the tables is lost.
        /// </summary>
        public static async Task BuildNewTables()
        {
            // After this returns, the per-user tables exist but are empty, since WipeLoginTables
            // recreates them, and the shared tables have been dropped. CreateAllTables then brings
            // the shared tables back.
            await DropAllTables();
            await CreateAllTables();
        }

        /// <summary>
        /// Runs every CreateTable call one after another on a thread-pool thread, which keeps the
        /// synchronous SQLite work off the caller's thread. It is also reached through
        /// BuildNewTables, where it runs after DropAllTables.
        /// </summary>
        public static async Task CreateAllTables()
        {
            await Task.Run(() =>
            {
                // Each repository property builds a new repository object here. These calls
                // therefore go through fresh instances that all sit on the connection
                // SQLiteDataRepository returns.
                UserRepository.CreateTable();
                HostApiRepository.CreateTable();
                HostUrlRepository.CreateTable();
                BillingBalanceRepository.CreateTable();
                StatementRepository.CreateTable();
                TransactionRepository.CreateTable();
                UsageForecastSummaryRepository.CreateTable();
                PaymentArrangementRepository.CreateTable();
                AccountRepository.CreateTable();
                AccountDeliveryChannelRepository.CreateTable();
                UsageRepository.CreateTable();
                UsageForecastSummaryRepository.CreateTable();
                ContactsRepository.CreateTable();
                FaqRepository.CreateTable();
                TipRepository.CreateTable();
                EnergyTipRepository.CreateTable();
                OutagesRepository.CreateTable();
                ApplianceRepository.CreateTable();
                PlanRepository.CreateTable();
                MilaTroDashboardRepository.CreateTable();
                MilaTroLedgerRepository.CreateTable();
                PlanStatusRepository.CreateTable();
                HelpMessageRespository.CreateTable();
                NotificationTokenRepository.CreateTable();
                NotificationRepository.CreateTable();
                AppSettingsRepository.CreateTable();
                MeterRepository.CreateTable();
                PrepaidBalanceRepository.CreateTable();
                DataSyncScheduleRepository.CreateTable();
                PaymentRepository.CreateTable();
                ConcessionRepository.CreateTable();
                StoredPaymentOptionsRepository.CreateTable();
                // No repository property in this list creates the receipt table, so the
                // PaymentReceipt table is created straight on the connection. ReceiptRepository
                // later reads and writes this table. The alias at the top of the file points
                // PaymentReceipt at the data model.
                SQLiteDataRepository.GetInstance().GetConnectionWithLock().CreateTable<PaymentReceipt>();
            });
        }
        
        /// <summary>
        /// Empties the per-user tables by dropping and recreating each one, so they still exist
        /// afterwards but have no rows. It also removes the per-user Preferences keys. Shared
        /// content such as users, host APIs, host URLs, contacts, FAQs, tips, outages, appliances,
        /// help messages and concessions is left untouched.
        /// </summary>
        public static async Task WipeLoginTables()
        {
            await Task.Run(() =>
            {
                // Each DropTable comes before its CreateTable. If the order were reversed, the new
                // table would be dropped at once and later saves to it would have no table to
                // write to.
                TransactionRepository.DropTable();
                TransactionRepository.CreateTable();

                BillingBalanceRepository.DropTable();
                BillingBalanceRepository.CreateTable();

                StatementRepository.DropTable();
                StatementRepository.CreateTable();

                PaymentArrangementRepository.DropTable();
                PaymentArrangementRepository.CreateTable();

                AccountRepository.DropTable();
                AccountRepository.CreateTable();

                AccountDeliveryChannelRepository.DropTable();
                AccountDeliveryChannelRepository.CreateTable();

                UsageRepository.DropTable();
                UsageRepository.CreateTable();

                UsageForecastSummaryRepository.DropTable();
                UsageForecastSummaryRepository.CreateTable();

                NotificationRepository.DropTable();
                NotificationRepository.CreateTable();

                MeterRepository.DropTable();
                MeterRepository.CreateTable();

                PrepaidBalanceRepository.DropTable();
                PrepaidBalanceRepository.CreateTable();

                PaymentRepository.DropTable();
                PaymentRepository.CreateTable();

                StoredPaymentOptionsRepository.DropTable();
                StoredPaymentOptionsRepository.CreateTable();
                
                PlanStatusRepository.DropTable();
                PlanStatusRepository.CreateTable();

                PlanRepository.DropTable();
                PlanRepository.CreateTable();

                MilaTroDashboardRepository.DropTable();
                MilaTroDashboardRepository.CreateTable();

                MilaTroLedgerRepository.DropTable();
                MilaTroLedgerRepository.CreateTable();

                DataSyncScheduleRepository.DropTable();
                DataSyncScheduleRepository.CreateTable();

                // The receipt table is dropped and recreated on the raw connection, matching the
                // way CreateAllTables creates it.
                SQLiteDataRepository.GetInstance().GetConnectionWithLock().DropTable<PaymentReceipt>();
                SQLiteDataRepository.GetInstance().GetConnectionWithLock().CreateTable<PaymentReceipt>();

                // The Xamarin.Essentials Preferences store is separate from SQLite, so dropping
                // tables does not clear these keys. Each key is removed by name. The first three
                // keys come from the enum's ToString value and the last three are literal strings.
                Preferences.Remove(AppDataPersistenceKeys.NotificationContinuationToken.ToString());
                Preferences.Remove(AppDataPersistenceKeys.ApplianceCalculatorData.ToString());
                // App.Current.Properties is where SaveTrackerRules writes the tracker rules. This
                // line removes only the entry held under the same key in Preferences.
                Preferences.Remove(AppDataPersistenceKeys.TrackerRules.ToString());
                Preferences.Remove("Credentials");
                Preferences.Remove("PendingPaymentTransactionId");
                Preferences.Remove("ContractType");
            });
        }

        /// <summary>
        /// Calls WipeLoginTables first, so the per-user tables end up recreated and empty, not
        /// missing. It then drops the shared tables and clears the stored credentials. Callers that
        /// need the shared tables back must run CreateAllTables afterwards, as BuildNewTables does.
        /// </summary>
        private static async Task DropAllTables()
        {
            await WipeLoginTables();
            await Task.Run(() =>
            {
                UserRepository.DropTable();
                HostApiRepository.DropTable();
                HostUrlRepository.DropTable();
                ContactsRepository.DropTable();
                FaqRepository.DropTable();
                TipRepository.DropTable();
                EnergyTipRepository.DropTable();
                OutagesRepository.DropTable();
                ApplianceRepository.DropTable();
                HelpMessageRespository.DropTable();
                ConcessionRepository.DropTable();
            });
            // This runs after the Task.Run block has finished. Credentials are therefore cleared
            // only once every drop has completed without throwing.
            LocalSettings.Credentials = null;

        }
        
        /// <summary>
        /// Each read of this property, like every repository property below, builds a new
        /// repository over the connection from
        /// SQLiteDataRepository.GetInstance().GetConnectionWithLock(). Two reads never return the
        /// same object.
        /// </summary>
        public static UserRepository UserRepository =>
            new UserRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static HostApiRepository HostApiRepository =>
            new HostApiRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static PaymentRepository PaymentRepository =>
           new PaymentRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static HostUrlRepository HostUrlRepository =>
            new HostUrlRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static StatementRepository StatementRepository =>
            new StatementRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        /// <summary>
        /// ReceiptRepository is not used in CreateAllTables or WipeLoginTables. Its table is
        /// managed through the PaymentReceipt type on the raw connection.
        /// </summary>
        public static ReceiptRepository ReceiptRepository =>
            new ReceiptRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static AccountRepository AccountRepository =>
            new AccountRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static AccountDeliveryChannelRepository AccountDeliveryChannelRepository =>
            new AccountDeliveryChannelRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static BillingBalanceRepository BillingBalanceRepository =>
            new BillingBalanceRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static TransactionRepository TransactionRepository =>
            new TransactionRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static UsageRepository UsageRepository =>
            new UsageRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static ContactsRepository ContactsRepository =>
            new ContactsRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static FaqRepository FaqRepository =>
            new FaqRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());
        
        public static TipRepository TipRepository =>
            new TipRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static EnergyTipRepository EnergyTipRepository =>
            new EnergyTipRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static OutagesRepository OutagesRepository =>
            new OutagesRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static ApplianceRepository ApplianceRepository =>
            new ApplianceRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static PlanStatusRepository PlanStatusRepository =>
        new PlanStatusRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static PlanRepository PlanRepository =>
            new PlanRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static MilaTroDashboardRepository MilaTroDashboardRepository =>
            new MilaTroDashboardRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static MilaTroLedgerRepository MilaTroLedgerRepository =>
            new MilaTroLedgerRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static HelpMessageRespository HelpMessageRespository =>
            new HelpMessageRespository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static NotificationTokenRepository NotificationTokenRepository =>
         new NotificationTokenRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static NotificationRepository NotificationRepository =>
           new NotificationRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static PaymentArrangementRepository PaymentArrangementRepository =>
            new PaymentArrangementRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static UsageForecastSummaryRepository UsageForecastSummaryRepository =>
            new UsageForecastSummaryRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static AppSettingsRepository AppSettingsRepository =>
           new AppSettingsRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static MeterRepository MeterRepository =>
           new MeterRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static PrepaidBalanceRepository PrepaidBalanceRepository =>
          new PrepaidBalanceRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static DataSyncScheduleRepository DataSyncScheduleRepository =>
          new DataSyncScheduleRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static ConcessionRepository ConcessionRepository =>
            new ConcessionRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        public static StoredPaymentOptionsRepository StoredPaymentOptionsRepository =>
          new StoredPaymentOptionsRepository(SQLiteDataRepository.GetInstance().GetConnectionWithLock());

        /// <summary>
        /// Copies the synced personal details onto the in-memory SessionInfo.UserInfo and then
        /// persists them. Home, mobile and work phone numbers go through
        /// PhoneNumber.FormatPhoneNumber before they are stored. Name, email and preferred name are
        /// copied unchanged.
        /// </summary>
        public static void SavePersonalDetails(DataSyncPersonalDetailsReponse personalDetails)
        {
            SessionInfo.UserInfo.Name = personalDetails.Name;
            SessionInfo.UserInfo.Email = personalDetails.Email;
            SessionInfo.UserInfo.HomePhone = Helpers.PhoneNumber.FormatPhoneNumber(personalDetails.HomePhone);
            SessionInfo.UserInfo.MobilePhone = Helpers.PhoneNumber.FormatPhoneNumber(personalDetails.MobilePhone);
            SessionInfo.UserInfo.PreferredName = personalDetails.PreferredName;
            SessionInfo.UserInfo.WorkPhone = Helpers.PhoneNumber.FormatPhoneNumber(personalDetails.WorkPhone);

            // SaveUserLogin is called with no arguments. For that reason the fields above have to
            // be on SessionInfo.UserInfo before this call.
            UserRepository.SaveUserLogin();
        }

        /// <summary>
        /// Stores the host API endpoints and named URLs from the configuration sync, then reloads
        /// both ConfigInfo lists from the repositories. No try block wraps this method, so a failed
        /// save propagates to the caller.
        /// </summary>
        public static void SaveConfiguration(DataSyncConfigurationResponse configurationResponse)
        {
            // A null Apis or Urls collection just skips that part. The reload at the end still
            // runs either way.
            if (configurationResponse.Apis != null)
                foreach (var api in configurationResponse.Apis)
                {
                    var hostApi = new Data.Models.HostApi
                    {
                        Name = api.Name,
                        Url = api.Url
                    };
                    HostApiRepository.Save(hostApi);
                }

            if (configurationResponse.Urls != null)
                foreach (var url in configurationResponse.Urls)
                {
                    var hostUrl = new Data.Models.HostUrl
                    {
                        Id = url.Id,
                        Url = url.Url
                    };
                    HostUrlRepository.Save(hostUrl);
                }

            // ConfigInfo.Apis and ConfigInfo.Urls are rebuilt from everything now in the tables,
            // not only from this response. Entries saved by earlier syncs stay in the lists unless
            // the repository's Save replaced them.
            ConfigInfo.Apis = HostApiRepository.GetList().ToList();
            ConfigInfo.Urls = HostUrlRepository.GetList().ToList();
        }
        /// <summary>
        /// Maps the payment configuration into the stored model. A null response is ignored and
        /// leaves the stored config as it is. No try block surrounds SaveConfig.
        /// </summary>
        public static void SavePaymentConfiguration(RestClient.HostApiData.PaymentConfigResponse paymentConfigResponse)
        {
            if (paymentConfigResponse != null)
            {
                // The surcharge fractions are multiplied by 100 and turned into doubles, so the
                // merchant fee is kept as a percentage. For example, 0.015 is stored as 1.5. The
                // minimum and maximum payment amounts are copied as they are.
                var paymentConfig = new Data.Models.PaymentConfigResponse()
                {
                    MerchantFeePrePaid = Convert.ToDouble(paymentConfigResponse.SurchargePercentagePrepaid * 100),
                    MerchantFeePostPaid = Convert.ToDouble(paymentConfigResponse.SurchargePercentagePostpaid * 100),
                    MaximumPaymentAmountPostPaid = paymentConfigResponse.MaximumPaymentAmountPostPaid,
                    MinimalPaymentAmountPostPaid = paymentConfigResponse.MinimalPaymentAmountPostPaid,
                    MaximumPaymentAmountPrepaid = paymentConfigResponse.MaximumPaymentAmountPrepaid,
                    MinimalPaymentAmountPrepaid = paymentConfigResponse.MinimalPaymentAmountPrepaid
                };

                PaymentRepository.SaveConfig(paymentConfig);
            }
        }

        /// <summary>
        /// Maps each synced transaction to a Transaction model and saves the whole list at once. A
        /// null list saves nothing. Any exception from SaveList is logged at Fatal level and
        /// swallowed, so the caller is never told about it.
        /// </summary>
        public static void SaveTransactions(List<DataSyncTransactionResponse> dataSyncTransactions)
        {
            var transactions = new List<Data.Models.Transaction>();

            if (dataSyncTransactions != null)
            {
                foreach (var dataSyncTransaction in dataSyncTransactions)
                {
                    var transaction = new Data.Models.Transaction()
                    {
                        TransactionId = dataSyncTransaction.TransactionId,
                        AccountNumber = dataSyncTransaction.AccountNumber,
                        Amount = dataSyncTransaction.Amount,
                        Description = dataSyncTransaction.Description,
                        TransactionDate = dataSyncTransaction.TransactionDate.LocalDateTime
                    };
                    transactions.Add(transaction);
                }

                try
                {
                    TransactionRepository.SaveList(transactions);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// For each account, this rebuilds the concession cards and delivery channels in their own
        /// tables and builds an Account row. All accounts are saved together at the end. Null input
        /// is ignored. The final AccountRepository.SaveList sits outside any try block, so a
        /// failure there propagates.
        /// </summary>
        public static void SaveAccounts(List<DataSyncAccountResponse> dataSyncAccounts)
        {
            var accounts = new List<Data.Models.Account>();

            if (dataSyncAccounts != null)
            {
                foreach (var dataSyncAccount in dataSyncAccounts)
                {
                    // All existing cards for the account are removed before the synced ones are
                    // added. After this method, the stored cards for the account match only this
                    // response.
                    ConcessionRepository.RemoveCards(dataSyncAccount.AccountNumber);

                    // Cards are gathered before inactive properties are filtered out. A card on an
                    // inactive property is therefore still stored, keyed by the account number and
                    // the property's ConsumerNumber.
                    foreach (var accProp in dataSyncAccount.Properties)
                    {
                        if (accProp.ConcessionCards != null)
                        {
                            foreach (var concession in accProp.ConcessionCards)
                            {

                                ConcessionRepository.AddCard(concession.CardNumber, concession.CardName, concession.CardType, dataSyncAccount.AccountNumber, accProp.ConsumerNumber);

                            }
                        }
                    }
                    

                    // This changes the response object in place. Only active properties are
                    // serialized into PropertiesJson below, and the caller's list no longer holds
                    // the inactive ones either.
                    dataSyncAccount.Properties.RemoveAll(p => !p.IsActive);
                    
                    var account = new Data.Models.Account()
                    {
                        Id = dataSyncAccount.Id,
                        AccountName = dataSyncAccount.AccountName,
                        AccountNumber = dataSyncAccount.AccountNumber,
                        ParentAccount = dataSyncAccount.ParentAccount,
                        PaymentNumber = dataSyncAccount.PaymentNumber,
                        PaymentExtension = dataSyncAccount.PaymentExtension,
                        Location = NameConverter.ShortAddress(dataSyncAccount.Location),
                        ABN = dataSyncAccount.ABN,
                        GstNumber = dataSyncAccount.GstNumber,
                        House = dataSyncAccount.PostalAddress.House,
                        Loc = dataSyncAccount.PostalAddress.Loc,
                        Lot = dataSyncAccount.PostalAddress.Lot,
                        PoBox = dataSyncAccount.PostalAddress.PoBox,
                        PostCode = dataSyncAccount.PostalAddress.PostCode,
                        State = dataSyncAccount.PostalAddress.State,
                        Street = dataSyncAccount.PostalAddress.Street,
                        Suburb = dataSyncAccount.PostalAddress.Suburb,
                        Town = dataSyncAccount.PostalAddress.Town,
                        Unit = dataSyncAccount.PostalAddress.Unit,
                        PropertiesJson = JsonConvert.SerializeObject(dataSyncAccount.Properties),
                        PayAsYouGoPaymentType = dataSyncAccount.PayAsYouGoPaymentType,
                        PayByDueDatePaymentType = dataSyncAccount.PayByDueDatePaymentType
                    };
                    var accountDeliveryChannel = new Data.Models.AccountDeliveryChannel();
                    // Existing channels for this account are deleted before the synced ones are
                    // saved, keeping only this response's channels.
                    AccountDeliveryChannelRepository.DeleteChannels(account.AccountNumber);
                    if (dataSyncAccount.DeliveryChannels != null)
                    {
                        foreach (var deliveryChannel in dataSyncAccount.DeliveryChannels)
                        {
                            accountDeliveryChannel.AccountId = dataSyncAccount.AccountNumber;
                            accountDeliveryChannel.Address = deliveryChannel.Address;
                            accountDeliveryChannel.Channel = deliveryChannel.Channel;
                            accountDeliveryChannel.Name = deliveryChannel.Name;

                            try
                            {
                                // The id that Save returns is what links the account to its
                                // current channel. When more than one channel has Selected set,
                                // the last one saved wins. When none is selected,
                                // CurrentDeliveryChannelId keeps its default value.
                                var channelId = AccountDeliveryChannelRepository.Save(accountDeliveryChannel);
                                
                                if (deliveryChannel.Selected)
                                {
                                    account.CurrentDeliveryChannelId = channelId;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.GetInstance()
                                    .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                            }
                        }
                    }

                    accounts.Add(account);
                }

                // Called once with every account built above, after all card and channel writes
                // for every account are done.
                AccountRepository.SaveList(accounts);
            }
        }

        /// <summary>
        /// Stores the concession card types, with each type's Discounts serialized to JSON, and the
        /// concession settings. When CardTypes is null nothing is saved, not even the settings.
        /// </summary>
        public static void SaveConcession(DataSyncConcessionResponse dataSyncConcession)
        {
            var concessions = new List<Data.Models.ConcessionCardType>();
            if (dataSyncConcession.CardTypes != null)
            {
                foreach( var dataSyncConcessionCardType in dataSyncConcession.CardTypes)
                {
                    var concessionCardType = new Data.Models.ConcessionCardType()
                    {
                        Key = dataSyncConcessionCardType.Key,
                        DisplayName = dataSyncConcessionCardType.DisplayName,
                        DiscountsJson = JsonConvert.SerializeObject(dataSyncConcessionCardType.Discounts)
                    };

                    concessions.Add(concessionCardType);
                    ConcessionRepository.SaveCardTypes(concessions);
                }

                // Settings are read straight from dataSyncConcession.Settings, without a null
                // check. Only MaxCardsPerNMI is taken from them.
                ConcessionRepository.SaveSettings(new Data.Models.ConcessionSettings() 
                { 
                    MaxCardsPerNMI = dataSyncConcession.Settings.MaxCardsPerNMI 
                });
            }
        }

        /// <summary>
        /// Maps and saves the billing balance of each account. A null list saves nothing. Save
        /// failures are logged and swallowed.
        /// </summary>
        public static void SaveBillingBalance(List<DataSyncBillingBalanceResponse> dataSyncBillingBalances)
        {
            var billingBalances = new List<Data.Models.BillingBalance>();

            if (dataSyncBillingBalances != null)
            {
                foreach (var dataSyncBillingBalance in dataSyncBillingBalances)
                {
                    var billingBalance = new Data.Models.BillingBalance()
                    {
                        AccountNumber = dataSyncBillingBalance.AccountNumber,
                        Balance = dataSyncBillingBalance.Balance,
                        EarliestOverdueDate = dataSyncBillingBalance.EarliestOverdueDate,
                        OverdueAmount = dataSyncBillingBalance.OverdueAmount
                    };
                    billingBalances.Add(billingBalance);
                }

                try
                {
                    BillingBalanceRepository.SaveList(billingBalances);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }
        /// <summary>
        /// Applies a payment locally, so balances reflect it before the next sync. The amount paid
        /// is subtracted from both Balance and OverdueAmount of every stored balance row whose
        /// account number matches, and the overdue figure is clamped at zero. All rows are then
        /// saved back, including rows that did not change.
        /// </summary>
        public static void UpdateBillingBalance(string accountNumber, decimal amountPaid)
        {
            List<Data.Models.BillingBalance> billingBalances = BillingBalanceRepository.GetBalances();
            if (billingBalances != null)
            {
                foreach (var billingBalance in billingBalances)
                {
                    if (billingBalance.AccountNumber == accountNumber)
                    {
                        // The decimal amount is cast to double to match the stored fields.
                        // Example: with Balance 120.50, OverdueAmount 40 and a payment of 50,
                        // Balance becomes 70.50 and OverdueAmount becomes -10, which the next line
                        // clamps to 0.
                        billingBalance.Balance = billingBalance.Balance - (double)amountPaid;
                        billingBalance.OverdueAmount = billingBalance.OverdueAmount - (double)amountPaid;
                        // Only the overdue amount is clamped. Balance may go below zero when the
                        // payment is larger than it.
                        if (billingBalance.OverdueAmount < 0.0) billingBalance.OverdueAmount = 0;
                    }
                }
                try
                {
                    BillingBalanceRepository.SaveList(billingBalances);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }
        /// <summary>
        /// Maps synced statements, saves them and then passes the synced statement ids to PdfHelper
        /// for local PDF cleanup. A null list skips both steps.
        /// </summary>
        public static void SaveStatements(List<DataSyncStatementResponse> dataSyncStatements)
        {
            if (dataSyncStatements != null)
            {
                var statements = new List<Data.Models.Statement>();
                foreach (var dataSyncStatement in dataSyncStatements)
                {
                    var statement = new Data.Models.Statement()
                    {
                        StatementId = dataSyncStatement.StatementId,
                        AccountNumber = dataSyncStatement.AccountNumber,
                        CloseBalance = dataSyncStatement.CloseBalance,
                        DueDate = dataSyncStatement.DueDate,
                        OpenBalance = dataSyncStatement.OpenBalance,
                        StatementDate = dataSyncStatement.StatementDate
                    };
                    statements.Add(statement);
                }

                try
                {
                    // PdfHelper comes from the dependency-injection container, so the helper's
                    // type must be registered before this runs. A failure to resolve it is caught
                    // and logged below, and then neither the save nor the cleanup happens.
                    var pdfHelper = DependencyInjectionManager.Resolve<PdfHelper>();

                    // The ids are copied into a separate list before saving. Cleanup then gets
                    // exactly the ids from this sync.
                    var currentIds = new List<long>(statements.Select(arg => arg.StatementId));
                    StatementRepository.SaveList(statements);
                    // Cleanup runs only after SaveList returns without throwing. A failed save
                    // leaves the local PDFs as they were.
                    pdfHelper.CleanUpLocalPdfs(currentIds);

                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Maps synced payment receipts into PaymentReceipt rows and saves them through
        /// ReceiptRepository. The receipt's TransactionId becomes PaymentId and AmountPaid becomes
        /// Amount. Null input is ignored, and save failures are logged.
        /// </summary>
        public static void SaveReceipts(List<DataSyncReceiptResponse> dataSyncReceipts)
        {
            if (dataSyncReceipts != null)
            {
                var receipts = new List<Data.Models.PaymentReceipt>();
                foreach (var dataSyncReceipt in dataSyncReceipts)
                {
                    var receipt = new Data.Models.PaymentReceipt()
                    {
                        AccountNumber = dataSyncReceipt.AccountNumber,
                        Amount = dataSyncReceipt.AmountPaid,
                        MaskedCardNumber = dataSyncReceipt.MaskedCardNumber,
                        CardType = dataSyncReceipt.CardType,
                        Fee = dataSyncReceipt.Fee,
                        FeePercentage = dataSyncReceipt.FeePercentage,
                        GST = dataSyncReceipt.GST,
                        PaymentId = dataSyncReceipt.TransactionId,
                        ReceiptNumber = dataSyncReceipt.ReceiptNumber,
                        ReceiptURL = dataSyncReceipt.ReceiptURL,
                        TransactionDateTime = dataSyncReceipt.TransactionDateTime
                    };
                    receipts.Add(receipt);
                }

                try
                {
                    ReceiptRepository.SaveList(receipts);

                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Stores usage intervals at the resolution the response names: hourly, daily or monthly.
        /// Each resolution maps the same fields onto its own model type and repository overload,
        /// keyed by the response's ConsumerNumber. Null input or an empty UsageList saves nothing
        /// and leaves the stored usage untouched.
        /// </summary>
        public static void SaveUsageIntervals(DataSyncUsageResponse dataSyncUsage)
        {
            if (dataSyncUsage != null)
            {
                try
                {
                    // A null UsageList throws here. The outer catch logs it, and nothing is saved.
                    if (dataSyncUsage.UsageList.Count > 0)
                    {
                        // Any Resolution value other than these three matches no case, so nothing
                        // is saved and nothing is logged.
                        switch (dataSyncUsage.Resolution)
                        {
                            case AggregateResolution.Hourly:
                                var usageHours = new List<Data.Models.UsageHourly>();
                                foreach (var dtoUsage in dataSyncUsage.UsageList)
                                {
                                    usageHours.Add(new Data.Models.UsageHourly()
                                    {
                                        ConsumerNumber = dataSyncUsage.ConsumerNumber,
                                        AggregateDate = dtoUsage.AggregateDate,
                                        Usage = dtoUsage.Usage,
                                        Buyback = dtoUsage.Buyback,
                                        Cost = dtoUsage.Cost
                                    });
                                }
                                // The consumer number is passed separately as well as being set on
                                // each row. It is the key the repository receives for this batch.
                                UsageRepository.SaveList(usageHours, dataSyncUsage.ConsumerNumber);
                                break;
                            case AggregateResolution.Daily:
                                var usageDays = new List<Data.Models.UsageDaily>();
                                foreach (var dtoUsage in dataSyncUsage.UsageList)
                                {
                                    usageDays.Add(new Data.Models.UsageDaily()
                                    {
                                        ConsumerNumber = dataSyncUsage.ConsumerNumber,
                                        AggregateDate = dtoUsage.AggregateDate,
                                        Usage = dtoUsage.Usage,
                                        Buyback = dtoUsage.Buyback,
                                        Cost = dtoUsage.Cost
                                    });
                                }
                                UsageRepository.SaveList(usageDays, dataSyncUsage.ConsumerNumber);
                                break;
                            case AggregateResolution.Monthly:
                                var usageMonths = new List<Data.Models.UsageMonthly>();
                                foreach (var dtoUsage in dataSyncUsage.UsageList)
                                {
                                    usageMonths.Add(new Data.Models.UsageMonthly()
                                    {
                                        ConsumerNumber = dataSyncUsage.ConsumerNumber,
                                        AggregateDate = dtoUsage.AggregateDate,
                                        Usage = dtoUsage.Usage,
                                        Buyback = dtoUsage.Buyback,
                                        Cost = dtoUsage.Cost
                                    });
                                }
                                UsageRepository.SaveList(usageMonths, dataSyncUsage.ConsumerNumber);
                                break;
                        }

                      
                    }
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Maps the forecast summaries and saves them. When the response is non-null but empty, one
        /// placeholder row is stored for the given account, so the account still has a forecast
        /// entry. A null list saves nothing.
        /// </summary>
        public static void SaveUsageForecastSummary(List<DataSyncUsageForecastResponse> dataSyncUsageForecasts, string accountNumber)
        {
            if (dataSyncUsageForecasts != null)
            {
                var usageForecasts = new List<Data.Models.UsageForecast>();
                foreach (var dataSyncUsageForecast in dataSyncUsageForecasts)
                {
                    var usageForecast = new Data.Models.UsageForecast()
                    {
                        AccountNumber = dataSyncUsageForecast.AccountNumber,
                        ConsumerNumber = dataSyncUsageForecast.ConsumerNumber,
                        CurrentSpend = dataSyncUsageForecast.CurrentSpend,
                        SpendPerDay = dataSyncUsageForecast.SpendPerDay,
                        CycleEndSpendEstimate = dataSyncUsageForecast.CycleEndSpendEstimate,
                        CycleStartDate = dataSyncUsageForecast.CycleStartDate,
                        CycleEndDate = dataSyncUsageForecast.CycleEndDate,
                    };
                    usageForecasts.Add(usageForecast);
                }

                // The placeholder uses -1 for CurrentSpend, SpendPerDay and CycleEndSpendEstimate,
                // and the current time for both cycle dates. Code that reads these values has to
                // treat -1 as "no forecast" and not as a real negative spend. The placeholder's
                // ConsumerNumber is left unset.
                if (usageForecasts.Count == 0)
                {
                    var usageForecast = new Data.Models.UsageForecast()
                    {
                        AccountNumber = accountNumber,
                        CurrentSpend = -1,
                        SpendPerDay = -1,
                        CycleEndSpendEstimate = -1,
                        CycleStartDate = DateTime.Now,
                        CycleEndDate = DateTime.Now,
                    };
                    usageForecasts.Add(usageForecast);
                }
                try
                {
                    UsageForecastSummaryRepository.SaveList(usageForecasts);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Splits each arrangement into two lists: direct-debit future payments and standard
        /// payments. Both go to PaymentArrangementRepository through separate SaveList calls, and
        /// SessionInfo's account information is reloaded afterwards. A null response or a null
        /// PaymentArrangements list ends up saving empty lists or nothing at all.
        /// </summary>
        public static void SavePaymentArrangements(DataSyncPaymentArrangementResponse dataSyncPaymentArrangements)
        {
            if (dataSyncPaymentArrangements != null)
            {
                var paymentArrangements = new List<Data.Models.PaymentArrangement>();
                var futureDirectDebitPayments = new List<Data.Models.DirectDebitFuturePayment>();

                // The first pass over the arrangements collects only DirectDebitPayments. Each
                // item takes its AccountNumber from the parent arrangement.
                if (dataSyncPaymentArrangements.PaymentArrangements != null)
                {
                    foreach (var paymentArrangement in dataSyncPaymentArrangements.PaymentArrangements)
                    {
                        if (paymentArrangement.DirectDebitPayments != null)
                        {
                            foreach (var arrangementValue in paymentArrangement.DirectDebitPayments)
                            {
                                var newArrangement = new DirectDebitFuturePayment()
                                {
                                AccountNumber = paymentArrangement.AccountNumber,
                                Amount = arrangementValue.Amount,
                                Description = arrangementValue.Description,
                                DueDate = arrangementValue.DueDate
                                };

                                futureDirectDebitPayments.Add(newArrangement);
                            }
                        }
                    }
                }
               
                // The second pass over the same arrangements collects the StandardPayments into
                // PaymentArrangement rows.
                if (dataSyncPaymentArrangements.PaymentArrangements != null)
                {
                    foreach (var paymentArrangement in dataSyncPaymentArrangements.PaymentArrangements)
                    {
                        if (paymentArrangement.StandardPayments != null)
                        {
                            foreach (var arrangementValue in paymentArrangement.StandardPayments)
                            {
                                var newArrangement = new Data.Models.PaymentArrangement()
                                {
                                    AccountNumber = paymentArrangement.AccountNumber,
                                    Amount = arrangementValue.Amount,
                                    Description = arrangementValue.Description,
                                    DueDate = arrangementValue.DueDate
                                };
                                paymentArrangements.Add(newArrangement);
                            }
                        }
                    }
                }
                try
                {
                    // Standard payments are saved first and direct-debit payments second. If the
                    // first save throws, the second save and the session reload are both skipped,
                    // and the error is logged.
                    PaymentArrangementRepository.SaveList(paymentArrangements);
                    PaymentArrangementRepository.SaveList(futureDirectDebitPayments);
                    // The reload runs only after both saves succeed, so SessionInfo reads the
                    // arrangements that were just stored.
                    SessionInfo.LoadAccountInfos();
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Maps synced contact entries, including their order and topic, and saves them as one
        /// list. A null list is ignored and save failures are logged.
        /// </summary>
        public static void SaveContacts(List<DataSyncContactsResponse> dataSyncContacts)
        {
            var contacts = new List<Data.Models.Contact>();

            if (dataSyncContacts != null)
            {
                foreach (var dataSyncContact in dataSyncContacts)
                {
                    var contact = new Data.Models.Contact()
                    {
                        Name = dataSyncContact.Name,
                        ContactType = dataSyncContact.ContactType,
                        Value = dataSyncContact.Value,
                        AdditionalDetails = dataSyncContact.AdditionalDetails,
                        Order = dataSyncContact.Order
                        , Topic = dataSyncContact.Topic
                    };
                    contacts.Add(contact);
                }

                try
                {
                    ContactsRepository.SaveList(contacts);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Builds the tracker rule set and stores it as JSON in App.Current.Properties under the
        /// TrackerRules key. A null response, or one whose first page rule has the AllPages
        /// trigger, is replaced by the generated all-pages rule set.
        /// </summary>
        public static void SaveTrackerRules(DataSyncTrackerRulesResponse dataSyncTrackerRules)
        {
            // Only the first page rule is checked for AllPages. A list such as [AllPages, Home]
            // becomes the generated set, but [Home, AllPages] is processed as it stands.
            if (dataSyncTrackerRules == null || 
                (dataSyncTrackerRules.PageNavigationRules != null &&
                 dataSyncTrackerRules.PageNavigationRules.Count>0 && 
                 dataSyncTrackerRules.PageNavigationRules[0].TriggerId == NavPageNames.AllPages.ToString()))
            {
                dataSyncTrackerRules = TrackAllPages();
            }

            if (dataSyncTrackerRules != null)
            {
                try
                {
                    var trackerRules = new TrackerRules();

                    // ActionRules, PageNavigationRules and UrlNavigationRules are each looped over
                    // without a null check. A null list throws, and the catch logs it, so no rules
                    // are stored for that sync.
                    foreach (var rule in dataSyncTrackerRules.ActionRules)
                    {
                        trackerRules.ActionRules.Add(new ActionTrackerRule() {
                            ActionId = TrackerRule.ActionEnumFromString(rule.TriggerId),
                            AccountNumber = rule.AccountNumber,
                            ContractType = rule.ContractType
                        });
                    }                    
                    foreach (var rule in dataSyncTrackerRules.PageNavigationRules)
                    {
                        trackerRules.PageNavigationRules.Add(new NavPageTrackerRule() {
                            NavPageId = TrackerRule.NavPageEnumFromString(rule.TriggerId),
                            AccountNumber = rule.AccountNumber,
                            ContractType = rule.ContractType
                        });
                    }                    
                    foreach (var rule in dataSyncTrackerRules.UrlNavigationRules)
                    {
                        trackerRules.UrlNavigationRules.Add(new NavUrlTrackerRule() {
                            NavUrlId = rule.TriggerId, 
                            AccountNumber = rule.AccountNumber,
                            ContractType =rule.ContractType
                        });
                    }

                    var serializedTrackerRules = Newtonsoft.Json.JsonConvert.SerializeObject(trackerRules);

                    // The key is checked first because adding a key that is already in the
                    // dictionary throws. The value is overwritten when the key exists and added
                    // when it does not.
                    if (App.Current.Properties.ContainsKey(AppDataPersistenceKeys.TrackerRules.ToString()))
                        App.Current.Properties[AppDataPersistenceKeys.TrackerRules.ToString()] = serializedTrackerRules;
                    else
                        App.Current.Properties.Add(AppDataPersistenceKeys.TrackerRules.ToString(), serializedTrackerRules);

                    // SavePropertiesAsync is what writes the properties dictionary to persistent
                    // storage. Without it the rules would exist only in memory for this run.
                    App.Current.SavePropertiesAsync();
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Generates a rule set that tracks every NavPageNames value except MainMenu, plus three
        /// fixed actions. All three lists start empty, not null, so SaveTrackerRules can loop over
        /// them.
        /// </summary>
        private static DataSyncTrackerRulesResponse TrackAllPages()
        {
            var trackers = new DataSyncTrackerRulesResponse() {
                ActionRules = new List<TrackerRule>(),                  
                PageNavigationRules = new List<TrackerRule>(),          
                UrlNavigationRules = new List<TrackerRule>()            
            };
            // Enum.GetValues lists every declared member, so a page added to NavPageNames is
            // tracked here with no further changes. The AllPages member is included too, because
            // only MainMenu is skipped.
            foreach (NavPageNames page in Enum.GetValues(typeof(NavPageNames)))
            {
                if (page != NavPageNames.MainMenu)                                            
                    trackers.PageNavigationRules.Add(new TrackerRule() { TriggerId = page.ToString() });
            }
            // The three action triggers are stored by their enum names. SaveTrackerRules turns
            // them back into enum values through TrackerRule.ActionEnumFromString.
            trackers.ActionRules.Add(new TrackerRule() { TriggerId = ActionNames.AppVersionining.ToString() });
            trackers.ActionRules.Add(new TrackerRule() { TriggerId = ActionNames.UsageHistorySwitch.ToString() });
            trackers.ActionRules.Add(new TrackerRule() { TriggerId = ActionNames.Logout.ToString() });

            return trackers;
        }
        
        /// <summary>
        /// Saves the synced FAQs and then refills ConfigInfo.Faqs from the table. The refill runs
        /// even when the input is null or the save failed, so the cache always matches what is
        /// stored.
        /// </summary>
        public static void SaveFaqs(List<DataSyncFaqResponse> dataSyncFaqs)
        {
            var faqs = new List<Data.Models.Faq>();

            if (dataSyncFaqs != null)
            {
                foreach (var dataSyncFaq in dataSyncFaqs)
                {
                    var faq = new Data.Models.Faq()
                    {
                        Topic = dataSyncFaq.Topic,
                        Question = dataSyncFaq.Question,
                        Answer = dataSyncFaq.Answer,
                        Order = dataSyncFaq.Order
                    };
                    faqs.Add(faq);
                }

                try
                {
                    FaqRepository.SaveList(faqs);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }

            var allFaqs = FaqRepository.GetList().ToList();
            // The existing collection is cleared and filled in place, not replaced. Code holding a
            // reference to ConfigInfo.Faqs sees the new contents.
            ConfigInfo.Faqs.Clear();
            foreach (var faq in allFaqs)
            {
                ConfigInfo.Faqs.Add(faq);
            }
        }

        /// <summary>
        /// Saves synced tips, mapping property type, contract type, title, body and order, then
        /// refills ConfigInfo.Tips in place from the full table, even when the input was null.
        /// </summary>
        public static void SaveTips(List<DataSyncTipsResponse> dataSyncTips)
        {
            var tips = new List<Data.Models.Tip>();

            if (dataSyncTips != null)
            {
                foreach (var dataSyncTip in dataSyncTips)
                {
                    var tip = new Data.Models.Tip()
                    {
                        PropertyType = dataSyncTip.PropertyType,
                        ContractType = dataSyncTip.ContractType,
                        Title = dataSyncTip.Title,
                        Body = dataSyncTip.Body,
                        Order = dataSyncTip.Order
                    };
                    tips.Add(tip);
                }

                try
                {
                    TipRepository.SaveList(tips);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
            var allTips = TipRepository.GetList().ToList();
            ConfigInfo.Tips.Clear();
            foreach (var tip in allTips)
            {
                ConfigInfo.Tips.Add(tip);
            }
        }

        /// <summary>
        /// Saves synced energy tips. The response's ApplianceType goes into the ApplianceId field.
        /// ConfigInfo.EnergyTips is then refilled in place from the whole table.
        /// </summary>
        public static void SaveEnergyTips(List<DataSyncEnergyTipsResponse> dataSyncEnergyTips)
        {
            var tips = new List<Data.Models.EnergyTip>();

            if (dataSyncEnergyTips != null)
            {
                foreach (var dataSyncTip in dataSyncEnergyTips)
                {
                    var tip = new Data.Models.EnergyTip()
                    {
                        ApplianceId = dataSyncTip.ApplianceType,
                        ContractType = dataSyncTip.ContractType,
                        Title = dataSyncTip.Title,
                        Body = dataSyncTip.Body,
                        Order = dataSyncTip.Order
                    };
                    tips.Add(tip);
                }

                try
                {
                    EnergyTipRepository.SaveList(tips);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }

            }
            var allTips = EnergyTipRepository.GetList().ToList();
            ConfigInfo.EnergyTips.Clear();
            foreach (var tip in allTips)
            {
                ConfigInfo.EnergyTips.Add(tip);
            }
        }

        /// <summary>
        /// Stores outage tips and their categories. The response object is read without a null
        /// check. Categories are processed only when OutageTips is non-null, so a response with
        /// tips missing stores no categories either.
        /// </summary>
        public static void SaveOutageTips(DataSyncOutageTipsResponse dataSyncOutageTips)
        {
            var tips = new List<Data.Models.OutageTip>();
            var categories = new List<Data.Models.OutageTipCategory>();

            if (dataSyncOutageTips.OutageTips != null)
            {
                foreach (var dataSyncTip in dataSyncOutageTips.OutageTips)
                {
                    var tip = new Data.Models.OutageTip()
                    {
                        OutageTipId = dataSyncTip.OutageTipId,
                        OutageTipCategoryId = dataSyncTip.OutageTipCategoryId,
                        Title = dataSyncTip.Title,
                        Body = dataSyncTip.Body,
                        Order = dataSyncTip.Order
                    };
                    tips.Add(tip);
                }

                foreach (var dataSyncCategory in dataSyncOutageTips.OutageTipCategories)
                {
                    var category = new Data.Models.OutageTipCategory()
                    {
                        OutageTipCategoryId = dataSyncCategory.OutageTipCategoryId,
                        Name = dataSyncCategory.Name,
                        MainCategoryKey = dataSyncCategory.MainCategoryKey,
                        Order = dataSyncCategory.Order
                    };
                    categories.Add(category);
                }

                try
                {
                    // Tips and categories are saved through separate calls. If the tip save
                    // throws, the category save is skipped, and the error is logged.
                    OutagesRepository.SaveTipsList(tips);
                    OutagesRepository.SaveTipsCategoryList(categories);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Maps each outage, including the centre coordinates and radius of the affected area, and
        /// saves the list. The response and its Result are dereferenced without a null check. A
        /// null Outages list saves nothing.
        /// </summary>
        public static void SaveOutages(DataSyncOutageResponse dataSyncOutages)
        {
            var outages = new List<Data.Models.Outage>();

            if (dataSyncOutages.Result.Outages != null)
            {
                foreach (var dataSyncOutage in dataSyncOutages.Result.Outages)
                {
                    var outage = new Data.Models.Outage()
                    {
                        OutageId = dataSyncOutage.OutageSK,
                        CreatedDate = dataSyncOutage.CreatedDate, 
                        StartDate = dataSyncOutage.StartDateTime, 
                        EstimatedFixDate = dataSyncOutage.EstimatedFixDateTime,
                        CustomerAffected = dataSyncOutage.CustomersAffected,
                        LastUpdatedDate = dataSyncOutage.UpdatedDateTime,
                        Status = dataSyncOutage.Status,
                        Region = dataSyncOutage.Region,
                        ServiceArea = dataSyncOutage.ServiceArea,
                        DepotName = dataSyncOutage.DepotName,
                        DepotContactNumber = dataSyncOutage.DepotContactNumber,
                        Type = dataSyncOutage.OutageType,
                        Radius = dataSyncOutage.Radius,
                        CenterLongitude = dataSyncOutage.CenterLongitude,
                        CenterLatitude = dataSyncOutage.CenterLatitude
                    };
                    outages.Add(outage);
                }

                try
                {
                    OutagesRepository.SaveOutageList(outages);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Maps appliances and appliance categories and hands both lists to one SaveAppliances
        /// call. The Appliances and ApplianceCategories collections are looped over without null
        /// checks, and a null response is ignored.
        /// </summary>
        public static void SaveAppliances(DataSyncAppliancesResponse appliancesData)
        {
            var appliances = new List<Data.Models.Appliance>();
            var applianceCategories = new List<Data.Models.ApplianceCategory>();

            if (appliancesData != null)
            {
                foreach (var dataSyncAppliance in appliancesData.Appliances)
                {
                    var appliance = new Data.Models.Appliance()
                    {
                        Id = dataSyncAppliance.Id,
                        CategoryType = dataSyncAppliance.CategoryType,
                        DefaultAmount = dataSyncAppliance.DefaultAmount,
                        DefaultMinutesUsedPerDay = dataSyncAppliance.DefaultMinutesUsedPerDay,
                        DefaultWattage = dataSyncAppliance.DefaultWattage,
                        Name = dataSyncAppliance.Name,
                        Order = dataSyncAppliance.Order
                    };
                    appliances.Add(appliance);
                }

                foreach (var dataSyncCategory in appliancesData.ApplianceCategories)
                {
                    var category = new Data.Models.ApplianceCategory()
                    {
                        Id = dataSyncCategory.Id,
                        Name = dataSyncCategory.Name,
                        DefaultEnergyPercent = dataSyncCategory.DefaultEnergyPercent,
                        Order = dataSyncCategory.Order
                    };
                    applianceCategories.Add(category);
                }

                try
                {
                    ApplianceRepository.SaveAppliances(appliances, applianceCategories);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Maps synced plans. Each plan's MilaTro object is serialized to JSON in MilaTroJson, so
        /// the stored row holds it as text. A null list is ignored and save failures are logged.
        /// </summary>
        public static void SavePlans(List<DataSyncPlanResponse> dataSyncPlans)
        {
            var plans = new List<Data.Models.Plan>();

            if (dataSyncPlans != null)
            {
                foreach (var dataSyncPlan in dataSyncPlans)
                {
                    var plan = new Data.Models.Plan()
                    {
                        PlanCode = dataSyncPlan.PlanCode,
                        PlanType = dataSyncPlan.PlanType,
                        PropertyType = dataSyncPlan.PropertyType,
                        FixedCharge = dataSyncPlan.FixedCharge,
                        VariableCharge = dataSyncPlan.VariableCharge,
                        MilaTroJson = JsonConvert.SerializeObject(dataSyncPlan.MilaTro)
                    };
                    plans.Add(plan);
                }

                try
                {
                    PlanRepository.SaveList(plans);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        

        /// <summary>
        /// Maps dashboard entries for each account and consumer. OnPeak and Message are stored as
        /// JSON strings. A null list is ignored and save failures are logged.
        /// </summary>
        public static void SaveMilaTroDashboards(List<DataSyncMilaTroDashboardResponse> dataSyncDashboards)
        {
            var dashboards = new List<Data.Models.MilaTroDashboard>();

            if (dataSyncDashboards != null)
            {
                foreach (var dataSyncDashboard in dataSyncDashboards)
                {
                    var dashboard = new Data.Models.MilaTroDashboard()
                    {
                        AccountNumber = dataSyncDashboard.AccountNumber,
                        ConsumerNumber = dataSyncDashboard.ConsumerNumber,
                        LastUpdated = dataSyncDashboard.LastUpdated,
                        Type = dataSyncDashboard.Type,
                        OnPeakJson = JsonConvert.SerializeObject(dataSyncDashboard.OnPeak),
                        MessageJson = JsonConvert.SerializeObject(dataSyncDashboard.Message)
                    };
                    dashboards.Add(dashboard);
                }

                try
                {
                    MilaTroDashboardRepository.SaveList(dashboards);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Maps ledger entries. Ledger and Discounts are stored as JSON, and an empty string is
        /// written when the source is null. BreachState is copied as it is.
        /// </summary>
        public static void SaveMilaTroLedgers(List<DataSyncMilaTroLedgerResponse> dataSyncLedgers)
        {
            var ledgers = new List<Data.Models.MilaTroLedgers>();

            if (dataSyncLedgers != null)
            {
                foreach (var dataSyncLedger in dataSyncLedgers)
                {
                    var ledger = new Data.Models.MilaTroLedgers()
                    {
                        AccountNumber = dataSyncLedger.AccountNumber,
                        ConsumerNumber = dataSyncLedger.ConsumerNumber,
                        BreachState = dataSyncLedger.BreachState,
                        LedgerJson = dataSyncLedger == null ? string.Empty : JsonConvert.SerializeObject(dataSyncLedger.Ledger),
                        DiscountJson = dataSyncLedger.Discounts == null ? string.Empty : JsonConvert.SerializeObject(dataSyncLedger.Discounts)
                    };
                    ledgers.Add(ledger);
                }

                try
                {
                    MilaTroLedgerRepository.SaveList(ledgers);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Saves help messages as name and content pairs, then replaces ConfigInfo.MessageList with
        /// the full table. The reload runs even when the input was null or the save failed.
        /// </summary>
        public static void SaveHelpMessages(List<DataSyncHelpMessageResponse> dataSyncHelpMessages)
        {
            var helpMessages = new List<Data.Models.HelpMessage>();

            if (dataSyncHelpMessages != null)
            {
                foreach (var dataSyncHelpMessage in dataSyncHelpMessages)
                {
                    var helpMessage = new Data.Models.HelpMessage()
                    {
                        Name = dataSyncHelpMessage.StringName,
                        Content = dataSyncHelpMessage.StringContent
                    };
                    helpMessages.Add(helpMessage);
                }

                try
                {
                    HelpMessageRespository.SaveList(helpMessages);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }

            ConfigInfo.MessageList = HelpMessageRespository.GetList().ToList();
        }

        /// <summary>
        /// Stores notification history when the response has at least one notification. Each row is
        /// marked as confirmed by the backend and not yet read. A null response, a null list or an
        /// empty list saves nothing.
        /// </summary>
        public static void SaveNotifications(DataSyncNotificationHistoryResponse dataSyncNotifications)
        {
            var notification = new List<Data.Models.Notification>();
            // One timestamp is taken before the loop, so every notification in a batch gets the
            // same ReceivedDT.
            var receivedDT = DateTime.Now;
            if (dataSyncNotifications?.Notifications != null && dataSyncNotifications.Notifications.Count > 0)
            {
                try
                {
                    foreach (var row in dataSyncNotifications.Notifications)
                    {
                        var item = new Data.Models.Notification
                        {
                            Body = row.Body,
                            NotificatioId = row.Id,
                            ReceivedDT = receivedDT,
                            Title = row.Title,
                            Type = row.Type,
                            AcknowledgementDateTime = row.AcknowledgementDateTime,
                            AcknowledgementRequired = row.AcknowledgementRequired,
                            CreatedDateTime = row.CreatedDateTime,
                            NotificationParameterJson = row.Details?.ToString(),
                            AcknowledgementBackendConfirmed = true,
                            HasNotBeenReadYet = true,
                        };
                        notification.Add(item);
                    }

                    NotificationRepository.SaveList(notification);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Flattens every meter under every property into one list. Each meter carries the
        /// response's account number and its property's consumer number. The list is saved keyed by
        /// the account number. The Properties and Meters collections are looped over without null
        /// checks.
        /// </summary>
        public static void SaveMeters(DataSyncMetersResponse dataSyncMeters)
        {
            var meters = new List<Data.Models.Meter>();

            if (dataSyncMeters != null)
            {
                foreach (var prop in dataSyncMeters.Properties)
                {
                    foreach (var meter in prop.Meters)
                    {
                        var item = new Data.Models.Meter()
                        {
                            AccountNumber = dataSyncMeters.AccountNumber,
                            MeterConnectionState = meter.MeterConnectionState,
                            MeterNumber = meter.MeterNumber,
                            ConsumerNumber = prop.ConsumerNumber
                        };
                        meters.Add(item);
                    }
                }

                try
                {
                    MeterRepository.SaveList(meters, dataSyncMeters.AccountNumber);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Stores the prepaid balance, days remaining, emergency credit, full credit balance and
        /// previous day's cost of a single account as one row. Null input is ignored, and a failed
        /// save is logged.
        /// </summary>
        public static void SavePrepaidBalance(DataSyncPrepaidBalanceResponse dataSyncPrepaidBalance)
        {
            if (dataSyncPrepaidBalance != null)
            {
                var prepaidBalance = new Data.Models.PrepaidBalance()
                {
                    AccountNumber = dataSyncPrepaidBalance.AccountNumber,
                    AccountBalance = dataSyncPrepaidBalance.AccountBalance,
                    DaysRemaining = dataSyncPrepaidBalance.DaysRemaining,
                    EmergencyCredit = dataSyncPrepaidBalance.EmergencyCredit,
                    FullCreditBalance = dataSyncPrepaidBalance.FullCreditBalance,
                    PreviousDayCost = dataSyncPrepaidBalance.PreviousDayCost
                };

                try
                {
                    PrepaidBalanceRepository.Save(prepaidBalance);
                }
                catch (Exception ex)
                {
                    Logging.GetInstance()
                        .Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                }
            }
        }
    }
}
