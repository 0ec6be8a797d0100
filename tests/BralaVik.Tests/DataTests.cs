/*
 * Exercises the data layer directly, without any screen: the local SQLite store, the repositories
 * over it, and the AutoMapper setup. Before each test the constructor creates the tables on the
 * main thread, so a test can write through DataRepositoryService and read back through the
 * matching repository. The store is the same one the app tests use. Tests therefore either put
 * back what they change or compare against counts taken first, as the notification and outage
 * tests do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVik.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Newtonsoft.Json;
using Xunit;

namespace BralaVik.Tests
{
    public class DataTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the tables are created before every test
        /// and none depends on another having run first.
        /// </summary>
        public DataTests()
        {
            using var main = TestPhone.Main();
            TestPhone.Await(DataRepositoryService.CreateAllTables());
        }

        /// <summary>
        /// Reads the raw row with SQL to show the password and login are not stored as given, then
        /// reads through the repository to show they come back as given.
        /// </summary>
        [Fact]
        public void UserSession_IsStoredEncryptedAndReadBackPlain()
        {
            using var main = TestPhone.Main();
            SessionInfo.UserInfo = new UserInfo
            {
                UserLogin = "olivia@example.com",
                Password = "Sunshine1!",
                AuthToken = "token-1",
                Name = "Olivia Harper",
                LoginDateTime = DateTimeOffset.Now,
                Expiration = DateTimeOffset.Now.AddHours(8),
            };
            DataRepositoryService.UserRepository.SaveUserLogin();

            var raw = Data.SQLiteDataRepository.GetInstance().GetConnectionWithLock()
                .Query<Data.Models.UserSession>("SELECT * FROM UserSession").Single();
            Assert.NotEqual("Sunshine1!", raw.Password);
            Assert.NotEqual("olivia@example.com", raw.UserLogin);

            var user = DataRepositoryService.UserRepository.GetLoggedInUser();
            Assert.Equal("Sunshine1!", user.Password);
            Assert.Equal("Olivia Harper", user.Name);
            Assert.Equal("token-1", user.AuthToken);

            // Logging out keeps the login but clears the token and marks the user logged out, so
            // GetLoggedInUser still returns a row to check.
            DataRepositoryService.UserRepository.LogoutUser();
            user = DataRepositoryService.UserRepository.GetLoggedInUser();
            Assert.True(user.IsLoggedOut);
            Assert.Null(user.AuthToken);
            Assert.Equal("olivia@example.com", user.UserLogin);
        }

        /// <summary>
        /// The 48 hourly values span two days, yet the hourly query for the first day returns 24,
        /// so it covers one calendar day.
        /// </summary>
        [Fact]
        public void Usage_IsKeptPerResolutionAndFoundByDate()
        {
            using var main = TestPhone.Main();
            var day = new DateTime(2026, 3, 14);
            DataRepositoryService.SaveUsageIntervals(new DataSyncUsageResponse
            {
                ConsumerNumber = "C1",
                Resolution = AggregateResolution.Hourly,
                UsageList = Enumerable.Range(0, 48).Select(h => new DTOUsageData { AggregateDate = day.AddHours(h), Usage = 1, Cost = 0.3 }).ToList(),
            });
            DataRepositoryService.SaveUsageIntervals(new DataSyncUsageResponse
            {
                ConsumerNumber = "C1",
                Resolution = AggregateResolution.Daily,
                UsageList = new List<DTOUsageData> { new DTOUsageData { AggregateDate = day, Usage = 24 } },
            });

            var repository = DataRepositoryService.UsageRepository;
            Assert.Equal(24, repository.GetUsageHourlyForDateByConsumer(day, "C1").Count);
            // Another consumer finds nothing, and the monthly query is empty because no monthly
            // rows were saved.
            Assert.Empty(repository.GetUsageHourlyForDateByConsumer(day, "C2"));
            Assert.Equal(24, repository.GetUsageDailyForDateByConsumer(day, "C1").Single().Usage);
            Assert.Empty(repository.GetUsageMonthlyForDateByConsumer(day, "C1"));
            // The earliest and latest dates span all 48 saved hours, from the first hour to 47
            // hours later.
            Assert.Equal(day, repository.GetEarliestUsageDateForConsumer<Data.Models.UsageHourly>("C1"));
            Assert.Equal(day.AddHours(47), repository.GetLatestUsageDateForConsumer<Data.Models.UsageHourly>("C1"));

            // A new answer for the same consumer replaces the old rows.
            DataRepositoryService.SaveUsageIntervals(new DataSyncUsageResponse
            {
                ConsumerNumber = "C1",
                Resolution = AggregateResolution.Hourly,
                UsageList = new List<DTOUsageData> { new DTOUsageData { AggregateDate = day.AddHours(5), Usage = 2 } },
            });
            // Only the one new row is found for that day, so none of its 24 earlier rows remain.
            Assert.Single(repository.GetUsageHourlyForDateByConsumer(day, "C1"));
        }

        /// <summary>
        /// PropertyInfoString is derived by the mapping; with IsPrePaid true, the test expects Plan
        /// Pre-paid.
        /// </summary>
        [Fact]
        public void AutoMapper_MapsStoredPropertiesAndPlansAsSessionInfoReadsThem()
        {
            using var main = TestPhone.Main();
            var mapper = AutoMapperConfig.Config.CreateMapper();
            var property = mapper.Map<PropertyInfo>(new AccountProperty
            {
                ConsumerNumber = "C1", ContractType = "Prepaid", IsPrePaid = true, PeakHourStart = 15, PeakHourEnd = 21,
                ConcessionCards = new List<PropertyConcessionCard> { new PropertyConcessionCard { CardNumber = "N1" } },
            });
            Assert.Equal("C1", property.ConsumerNumber);
            Assert.True(property.IsPrePaid);
            Assert.Equal(21, property.PeakHourEnd);
            Assert.Equal("N1", property.ConcessionCards.Single().CardNumber);
            Assert.Equal("Plan Pre-paid", property.PropertyInfoString);

            // The account and plan mappings are checked on their key field only.
            var account = mapper.Map<AccountInfo>(new Data.Models.Account { AccountNumber = "201456", AccountName = "Olivia Harper" });
            Assert.Equal("201456", account.AccountNumber);
            var plan = mapper.Map<Models.BralaVik>(new Data.Models.Plan { PlanCode = "T31", PlanType = "Standard" });
            Assert.Equal("T31", plan.PlanCode);
        }

        [Fact]
        public void SaveAccounts_KeepsActivePropertiesAndCardsOfAllProperties()
        {
            using var main = TestPhone.Main();
            DataRepositoryService.SaveAccounts(new List<DataSyncAccountResponse>
            {
                new DataSyncAccountResponse
                {
                    Id = "A1",
                    AccountNumber = "201456",
                    AccountName = "Olivia Harper",
                    Location = "1 Main St, Springfield, WA",
                    PostalAddress = new DataSyncAccountResponse.Address { Street = "Main St", PostCode = "6000" },
                    Properties = new List<AccountProperty>
                    {
                        new AccountProperty { ConsumerNumber = "C1", ContractType = "Credit", IsActive = true },
                        new AccountProperty
                        {
                            ConsumerNumber = "C2", IsActive = false,
                            ConcessionCards = new List<PropertyConcessionCard> { new PropertyConcessionCard { CardNumber = "N1", CardName = "Olivia", CardType = "Pension" } },
                        },
                    },
                    DeliveryChannels = new List<DataSyncAccountResponse.DeliveryChannel>
                    {
                        new DataSyncAccountResponse.DeliveryChannel { Name = "Post", Channel = "Post" },
                        new DataSyncAccountResponse.DeliveryChannel { Name = "Email", Channel = "Email", Address = "o@example.com", Selected = true },
                    },
                },
            });

            var account = DataRepositoryService.AccountRepository.GetByNumber("201456");
            Assert.Equal("Olivia Harper", account.AccountName);
            // The location is stored without the text after its last comma, so the trailing state
            // is dropped.
            Assert.Equal("1 Main St, Springfield", account.Location);
            Assert.Equal("Main St", account.Street);
            // Only the active property is kept in PropertiesJson, while concession cards are
            // stored for the inactive property as well.
            var properties = JsonConvert.DeserializeObject<List<AccountProperty>>(account.PropertiesJson);
            Assert.Equal("C1", properties.Single().ConsumerNumber);
            Assert.Equal("N1", DataRepositoryService.ConcessionRepository.GetCards("C2").Single().ConcessionCardNumber);
            // The delivery channel marked Selected becomes the account's current one.
            Assert.Equal("Email", DataRepositoryService.AccountDeliveryChannelRepository.GetDeliveryChannel(account.CurrentDeliveryChannelId).Channel);

            // An answer that holds an account twice fails as a whole and the stored accounts stay.
            var twice = new DataSyncAccountResponse
            {
                Id = "A2", AccountNumber = "201999", Location = "2 High St, Springfield, WA",
                PostalAddress = new DataSyncAccountResponse.Address(), Properties = new List<AccountProperty>(),
            };
            Assert.ThrowsAny<Exception>(() => DataRepositoryService.SaveAccounts(new List<DataSyncAccountResponse> { twice, twice }));
            Assert.Equal("Olivia Harper", DataRepositoryService.AccountRepository.GetByNumber("201456").AccountName);
            // The second account of the failed batch must be absent, so nothing from that batch
            // was written.
            Assert.Null(DataRepositoryService.AccountRepository.GetByNumber("201999"));
        }

        [Fact]
        public void SaveNotifications_StoresThemUnreadAndKeepsThemOnAnEmptyAnswer()
        {
            using var main = TestPhone.Main();
            // Counts unread only after marking all as read, so notifications already in the store
            // do not change the expected numbers.
            DataRepositoryService.NotificationRepository.MarkAllAsRead();
            var before = DataRepositoryService.NotificationRepository.AmountOfUnreadNotifications();
            DataRepositoryService.SaveNotifications(new DataSyncNotificationHistoryResponse
            {
                Notifications = new List<DataSyncNotification>
                {
                    new DataSyncNotification { Id = "N-1", Title = "Bill ready", Body = "Your bill is ready", Type = "Bill", CreatedDateTime = DateTime.Now, AcknowledgementRequired = true },
                    new DataSyncNotification { Id = "N-2", Title = "Outage", Body = "Planned outage", Type = "Outage", CreatedDateTime = DateTime.Now },
                },
            });
            Assert.Equal(before + 2, DataRepositoryService.NotificationRepository.AmountOfUnreadNotifications());
            // Only the notification that requires acknowledgement appears in the unacknowledged
            // list.
            Assert.Equal("N-1", DataRepositoryService.NotificationRepository.GetUnAcknowledgedList().Single().NotificatioId);

            DataRepositoryService.NotificationRepository.MarkAsRead("N-1");
            // An empty answer deletes nothing: after one is marked read, the other stays unread,
            // which leaves before + 1.
            DataRepositoryService.SaveNotifications(new DataSyncNotificationHistoryResponse { Notifications = new List<DataSyncNotification>() });
            Assert.Equal(before + 1, DataRepositoryService.NotificationRepository.AmountOfUnreadNotifications());
        }

        [Fact]
        public void SaveOutages_ReplacesTheListWithTheAnswersOutages()
        {
            using var main = TestPhone.Main();
            // The app's store is shared with the app tests: the served outages are put back after.
            var served = DataRepositoryService.OutagesRepository.GetOutageList().ToList();
            try
            {
                DataRepositoryService.SaveOutages(new DataSyncOutageResponse
                {
                    Result = new DataSyncOutageResponseResult
                    {
                        Outages = new List<DataSyncOutageResponse.Outage>
                        {
                            new DataSyncOutageResponse.Outage { OutageSK = 7, OutageType = "Planned", CustomersAffected = 120, CenterLatitude = -31.95, CenterLongitude = 115.86, Status = "Active" },
                        },
                    },
                });
                // Single shows that the answer replaced the list instead of adding to it. The
                // check also covers the field mapping from OutageSK to OutageId and from
                // CustomersAffected to CustomerAffected.
                var outage = DataRepositoryService.OutagesRepository.GetOutageList().Single();
                Assert.Equal(7, outage.OutageId);
                Assert.Equal("Planned", outage.Type);
                Assert.Equal(120, outage.CustomerAffected);
                Assert.Equal(-31.95, outage.CenterLatitude);
            }
            finally
            {
                // Runs even when an assertion fails, so the app tests still see the outages as
                // served.
                DataRepositoryService.OutagesRepository.SaveOutageList(served);
            }
        }
    }
}
