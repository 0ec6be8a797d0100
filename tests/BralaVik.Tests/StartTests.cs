/*
 * Drives the app on the test phone through start-up, the sync timer, tab switching, the Home
 * dashboard, the slide-out panel, the tutorials and XAML loading, checking each against the screen
 * text and against what the test server answers or logs. Every test opens its phone with
 * TestPhone.Main and disposes it at the end. The two tests that build a second App hand the shared
 * app back through CarryOn in a finally block, so later tests keep a consistent
 * Application.Current. The Home tiles are checked against figures worked out from the server's own
 * answers, not fixed numbers. The helpers at the end date rows back in the sync schedule table and
 * call a non-public timer method, so a sync can be forced on demand.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BralaVik.Data;
using BralaVik.Helpers;
using BralaVik.Pages;
using BralaVik.Phone.Platform;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Start-up, the background refresh, the tabs, the Home dashboard, the slide-out and the tutorials.
    /// </summary>
    public class StartTests : AppTests
    {
        [Fact]
        public void Start_ShowsStartingUpThenTheHomeTab_SignedInWithoutAskingThePin()
        {
            using var main = TestPhone.Main();
            // Signing in first and then storing "user|password", encrypted with a key made of a
            // fixed prefix and the PIN, gives the restart stored credentials to sign in with
            // without asking for the PIN.
            LogIn(Liam, LiamPassword);
            // A PIN is kept, as the PIN set-up leaves it.
            LocalSettings.Credentials = new Cipher().Encrypt($"{Liam}|{LiamPassword}", "ENCRYPTION_KEY_PLACEHOLDER" + "2580");

            // The phone starts the app again on the same storage.
            var restarted = new App();
            try
            {
                // The screen is read before PhonePlatform.Start runs the start.
                Assert.Contains("Starting up", _phone.Look().Text);
                PhonePlatform.Start(restarted);
                // RunUntil runs the platform loop until HasStarted holds or sixty seconds pass,
                // and returns false on a timeout, which fails with the message.
                Assert.True(PhonePlatform.Loop.RunUntil(() => HasStarted(restarted), TimeSpan.FromSeconds(60)), "the start did not end");
                var home = Screen();
                // The lifecycle's front page must also be the main navigation page, not only the
                // app's main page.
                Assert.IsType<MainNavigationPage>(PhonePlatform.Lifecycle.FrontPage);
                // The greeting depends on the time of day, so any of the three is accepted,
                // followed by the signed-in user's account.
                Assert.Matches(@"Good (morning|afternoon|evening)\s+Account 302789", home);
                Assert.False(SessionInfo.UserInfo.IsLoggedOut);
            }
            finally
            {
                // This runs whether the asserts pass or not, so a failed start still leaves
                // Application.Current set for the tests that follow.
                CarryOn(restarted);
            }
        }

        [Fact]
        public void Start_OfflineWithNoServerDataYet_ShowsTheClosingPage()
        {
            using var main = TestPhone.Main();
            // A fresh install has no list of the server's interfaces yet.
            var apis = DataRepositoryService.HostApiRepository.GetList().ToList();
            // The saved list is held in apis and written back in the finally block. Dropping and
            // recreating the table leaves it empty.
            DataRepositoryService.HostApiRepository.DropTable();
            DataRepositoryService.HostApiRepository.CreateTable();
            // With no network and no saved interfaces, the start is expected to end on the closing
            // page.
            DeviceStandIn.NetworkAccess = NetworkAccess.None;
            var offline = new App();
            try
            {
                // The asserts follow Start directly, without running the loop, so the closing page
                // must already be the main page when Start returns.
                PhonePlatform.Start(offline);
                var screen = Screen();
                Assert.IsType<ClosingPage>(offline.MainPage);
                Assert.Contains("No internet connection", screen);
                Assert.Contains("[ Close ]", screen);
            }
            finally
            {
                // Network access and the interface list are restored before CarryOn, so later
                // tests start online with the saved interfaces.
                DeviceStandIn.NetworkAccess = NetworkAccess.Internet;
                DataRepositoryService.HostApiRepository.SaveList(apis);
                CarryOn(offline);
            }
        }

        [Fact]
        public void Sync_OnTheTimersTick_FetchesWhatHasExpired()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            // Only the balance service is made due; the account service stays fresh, which the
            // DoesNotContain assertion below relies on.
            Expire<BillingBalanceDataSyncService>();

            // Counting the log lines before the tick lets Skip keep only the lines that the tick
            // added.
            var calls = TestServer.Log.Count;
            TimerTick();
            var tick = TestServer.Log.Skip(calls).ToList();
            // A log line ends with the status code, so the balance call must have been answered
            // with 200.
            Assert.Contains(tick, line => line.Contains("POST /billing/balance?") && line.EndsWith("200"));
            Assert.DoesNotContain(tick, line => line.Contains("/billing/account/get"));
        }

        [Fact]
        public void Sync_WhenTheServerNoLongerKnowsTheSession_LogsOut()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            // The server ends the session, as when its token runs out.
            using (var server = new HttpClient { BaseAddress = new Uri(TestServer.Url) })
            {
                // Logging out on the server with the app's own token ends the session the app
                // still holds.
                server.DefaultRequestHeaders.Add("Auth-Token", SessionInfo.UserInfo.AuthToken);
                TestServer.Ask(server, "/main/auth/logout", new { });
            }
            // The balance sync is then made due, so the next tick calls the server with the ended
            // session's token.
            Expire<BillingBalanceDataSyncService>();

            TimerTick();
            // The forced log-out dialog must show before Answer dismisses it; the log must then
            // hold a 401 answer to the balance call.
            Assert.Contains("Forced log out", Screen());
            Answer("Ok");
            Assert.Contains(TestServer.Log, line => line.Contains("POST /billing/balance?") && line.EndsWith("401"));
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
            // Once logged out, the Home tab shows the prompt for signed-out users.
            Assert.Contains("Register to access extra features", Screen());
        }

        [Fact]
        public void Tabs_FollowTheLoginStateAndTheContractType()
        {
            using var main = TestPhone.Main();
            // Signed out, the Usage tab offers registration, and Bills is among the tabs.
            Tab("Usage");
            var loggedOut = Screen();
            Assert.Contains("[ Register ]", loggedOut);
            Assert.Contains("Bills", loggedOut);

            // This account's Usage tab has the appliance calculator but no e-mail usage, and it
            // has a Buy tab with receipts and the account number.
            LogIn(Liam, LiamPassword);
            Tab("Usage");
            var usage = Screen();
            Assert.Contains("Appliances", usage);
            Assert.DoesNotContain("Email usage", usage);
            Tab("Buy");
            var buy = Screen();
            Assert.Contains("Receipts", buy);
            Assert.Contains("Account 302789", buy);
            // Logging out between the two users means each sign-in starts from the signed-out
            // state.
            LogOut();

            // The other account has e-mail usage and a total whose first digit is not zero, and a
            // Pay tab with plans but no receipts.
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            var creditUsage = Screen();
            Assert.Contains("Email usage", creditUsage);
            Assert.Matches(@"Total Usage [1-9]", creditUsage);
            Tab("Pay");
            var pay = Screen();
            Assert.Contains("Plans", pay);
            Assert.DoesNotContain("Receipts", pay);
            LogOut();
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void Home_ShowsTheContractsTilesWithTheServersFigures()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            // The Home screen is read once, right after the sign-in, and every tile below is
            // matched against that text.
            var credit = Screen();
            using (var server = TestServer.SignedIn(Olivia, OliviaPassword))
            {
                // Each expected figure is asked of the server by a client signed in as the same
                // user, with that user's account and consumer numbers.
                var forecast = TestServer.Ask(server, "/usage/stats/forecast", new { AccountNumber = "201456" })[0];
                var days = TestServer.Ask(server, "/usage/get", new { ConsumerNumber = "80020011223", Resolution = "Daily" })["UsageList"].AsArray();
                // The current bill period is made of the daily readings dated from the forecast's
                // cycle start to its cycle end, both ends included and compared by calendar day.
                var period = days.Where(d => Day(d["AggregateDate"]) >= Day(forecast["CycleStartDate"]) && Day(d["AggregateDate"]) <= Day(forecast["CycleEndDate"])).ToList();
                // The last daily reading in the list stands for the Yesterday tiles.
                var yesterday = days.Last();
                var balance = TestServer.Ask(server, "/billing/balance", new { })[0];
                // Only the outage in this account's area is checked; First throws if the server
                // lists none there.
                var outage = TestServer.Ask(server, "/outages/api/Outages", new { })["Result"]["Outages"].AsArray().First(o => (string)o["ServiceArea"] == "Greenfield");

                AssertTile(credit, "Outage", (string)outage["OutageType"], "Greenfield");
                // Units rounds the sum, so a period total of 12.4 or 11.6 is expected as "12
                // units".
                AssertTile(credit, "Usage", Units(period.Sum(d => (double)d["Usage"])), "Current bill period");
                AssertTile(credit, "Usage", Units((double)yesterday["Usage"]), "Yesterday");
                AssertTile(credit, "RE Buyback", Units(period.Sum(d => (double)d["Buyback"])), "Current bill period");
                AssertTile(credit, "RE Buyback", Units((double)yesterday["Buyback"]), "Yesterday");
                // With a payment arrangement the balance is shown as owing, not as overdue.
                AssertTile(credit, "Account balance", $"${(double)balance["Balance"]:F2}", "Overdue", "No");
                // The projected bill is expected in whole dollars (F0), while the account balance
                // keeps cents (F2).
                AssertTile(credit, "Projected bill", $"${(double)forecast["CycleEndSpendEstimate"]:F0}");
            }
            // The meter balance tile belongs to the other account's contract and must not show
            // here.
            Assert.DoesNotContain("Meter balance", credit);
            LogOut();

            LogIn(Liam, LiamPassword);
            var prepaid = Screen();
            using (var server = TestServer.SignedIn(Liam, LiamPassword))
            {
                var meter = TestServer.Ask(server, "/prepaid/balance", new { AccountNumber = "302789" });
                // The meter balance keeps two decimals.
                AssertTile(prepaid, "Meter balance", $"${(double)meter["AccountBalance"]:F2}");
                // The tile adds up yesterday's hourly costs, each as the server rounds it.
                var hours = TestServer.Ask(server, "/usage/get", new { ConsumerNumber = "80030022334", Resolution = "Hourly" })["UsageList"].AsArray();
                // Day drops the time of day, so every hourly reading dated yesterday is summed,
                // and the sum is not rounded before F2 formats it.
                var cost = hours.Where(h => Day(h["AggregateDate"]) == DateTime.Today.AddDays(-1)).Sum(h => (double)h["Cost"]);
                AssertTile(prepaid, "Cost", $"{cost:F2}", "Yesterday");
            }
            // None of the first account's credit tiles may show for this contract.
            Assert.DoesNotContain("Account balance", prepaid);
            Assert.DoesNotContain("Projected bill", prepaid);
            Assert.DoesNotContain("RE Buyback", prepaid);
        }

        [Fact]
        public void SlideOut_ShowsTheAccount_AndItsLinksNavigateAndCloseIt()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            // The test expects this icon to open the slide-out.
            Tap("<icon f007>");
            var panel = Screen();
            Assert.True(Navigation.IsSlideOutOpen);
            Assert.Matches(@"Account\s+201456\s+Olivia Harper", panel);
            Assert.Contains("12 Banksia Street, Greenfield WA 6055 Tariff A1", panel);
            Assert.Matches(@"Billing by email\s+olivia.harper@example.com", panel);
            Assert.Matches(@"Home phone number\s+08 9234 5678\s+Mobile phone number\s+0412 345 001\s+Work phone number\s+08 9345 6789", panel);

            // The link opens the feedback page with the "Update my details" sub-topic chosen, and
            // the panel closes on the way.
            Tap("Contact details not correct? / Let us know");
            var feedback = Screen();
            Assert.Contains("picker 'Choose a sub-topic': Update my details", feedback);
            Assert.False(Navigation.IsSlideOutOpen);
            // The panel's text must be gone from the screen, not only flagged as closed.
            Assert.DoesNotContain("Contact details not correct?", feedback);

            // With the panel open again, tapping the tariff line leads to the accounts page and
            // also closes the panel.
            Tap("<icon f007>");
            TapWhere("Tariff A1");
            var accounts = Screen();
            Assert.Contains("[ Moving? Call us ]", accounts);
            Assert.False(Navigation.IsSlideOutOpen);
            Assert.DoesNotContain("Contact details not correct?", accounts);
        }

        [Fact]
        public void Tutorials_ShowOnTheFirstVisitOnly_AndTheHelpIconShowsThemAgain()
        {
            using var main = TestPhone.Main();
            // As on a fresh install: no tutorial has been seen yet.
            foreach (var page in new[] { "Home", "Outages", "MilaTroDashboard", "ApplianceCalculator", "ProjectedBill" })
            {
                // One preference flag per page, keyed by the prefix and the page name; removing
                // these five makes each of the five pages show its tutorial again.
                Preferences.Remove("TutorialShownAlready" + page);
            }
            LogIn(Ava, AvaPassword);
            // Each page shows its tutorial on its first visit; SeeTutorial steps through it and
            // closes it, which sets that page's flag.
            SeeTutorial("Check your Account headlines banner");
            Tab("Outages");
            SeeTutorial("Check Planned and Unplanned outages");
            Tab("Usage");
            SeeTutorial("Your MilaTro dashboard allows you to monitor today's usage");
            Tap("Appliances");
            SeeTutorial("To estimate your household appliance usage");
            Tab("Bills");
            SeeTutorial("Track how much your next bill might be");

            LogOut();
            LogIn(Ava, AvaPassword);
            // After logging out and in again, the flags set above still hold, so neither page
            // shows its tutorial.
            Assert.DoesNotContain("Check your Account headlines banner", Screen());
            Tab("Outages");
            Assert.DoesNotContain("Check Planned and Unplanned outages", Screen());
            // The help icon shows the page's tutorial again even though its flag is set.
            Tap("<icon f059>");
            SeeTutorial("Check Planned and Unplanned outages");
        }

        [Fact]
        public void EveryPageAndComponent_LoadsItsXaml()
        {
            using var main = TestPhone.Main();
            // Not the main navigation page: the app's start loads it, and a second one would take
            // the app's navigation over from the one on the screen.
            var types = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null && t != typeof(MainNavigationPage))
                .Where(t => (t.Namespace == "BralaVik.Pages" && typeof(Page).IsAssignableFrom(t))
                    || (t.Namespace == "BralaVik.Components" && typeof(View).IsAssignableFrom(t)))
                .ToList();
            // The lower bound on the count makes the test fail if the filter finds too few types,
            // instead of passing over a near-empty list.
            Assert.True(types.Count > 80);
            foreach (var type in types)
            {
                // Constructing each page or view runs its constructor, so any exception thrown
                // while it loads fails the test.
                Assert.NotNull(Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Started means the main page is a NavigationPage whose root page is the main navigation
        /// page; any other main page, or none, gives false.
        /// </summary>
        static bool HasStarted(App app) => (app.MainPage as NavigationPage)?.RootPage is MainNavigationPage;

        /// <summary>
        /// After a second start on the phone: an app that reached its main page carries on as the
        /// shared app (as a restarted app would); otherwise the shared app is the current one again.
        /// </summary>
        static void CarryOn(App started)
        {
            // Only a fully started app takes over as the shared _app. For example, the offline
            // start ends with the closing page as its main page, so HasStarted is false and the
            // old app stays shared.
            if (HasStarted(started))
            {
                _app = started;
            }
            // Constructing an App makes it Application.Current in Xamarin.Forms, so the current
            // app is set explicitly in both cases.
            Application.Current = _app;
        }

        /// <summary>
        /// Dates the last sync of a sync service back a day, as if its expiry had passed.
        /// </summary>
        static void Expire<T>()
        {
            // The connection is taken together with its lock, so the update does not run alongside
            // the app's own use of the database.
            var db = SQLiteDataRepository.GetInstance().GetConnectionWithLock();
            using (db.Lock())
            {
                // The row is matched on the type's simple name. If no row has that name, the
                // update changes nothing and the service is not made due.
                db.Execute("UPDATE DataSyncSchedule SET LastTimeSynced = ? WHERE DataType = ?", DateTime.Now.AddDays(-1), typeof(T).Name);
            }
        }

        /// <summary>
        /// Runs what the app's one-minute sync timer runs on each tick, and lets the calls finish.
        /// </summary>
        static void TimerTick()
        {
            // The tick handler is non-public, so reflection invokes it on the manager's instance.
            // If the name changes, GetMethod returns null and the Invoke call throws.
            typeof(DataSyncServiceManager).GetMethod("TimeIsUpToRefresh", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(DataSyncServiceManager.GetInstance(), null);
            WaitForSync();
        }

        /// <summary>
        /// The page shows its tutorial, with <paramref name="step"/> among its steps; they are gone
        /// through to the end.
        /// </summary>
        void SeeTutorial(string step)
        {
            // The text of every step is gathered, because the expected step may be on any page of
            // the tutorial, not only the first.
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            var steps = shot.Text;
            // Next is tapped at most five times, so a Next button that never goes away cannot keep
            // the loop running. The loop also stops as soon as no Next button shows.
            for (var i = 0; i < 5 && shot.Items.Any(item => item.Description == "button Next"); i++)
            {
                shot.Items.First(item => item.Description == "button Next").Tap();
                shot = _phone.Settle(TimeSpan.FromSeconds(10));
                steps += shot.Text;
            }
            Assert.Contains(step, steps);
            // Got it closes the tutorial; First throws if the last step has no such button.
            shot.Items.First(item => item.Description == "button Got it").Tap();
            // The step's text being gone shows that the tutorial has closed.
            Assert.DoesNotContain(step, Screen());
        }

        /// <summary>
        /// Each line is escaped and the lines are joined with \s+, so the texts must appear in
        /// order with only whitespace between them. For example, Usage, "12 units", Yesterday
        /// becomes Usage\s+12\ units\s+Yesterday, because Regex.Escape escapes the space.
        /// </summary>
        static void AssertTile(string screen, params string[] lines) =>
            Assert.Matches(string.Join(@"\s+", lines.Select(Regex.Escape)), screen);

        /// <summary>
        /// The value is rounded to whole units, and the singular is used only for a magnitude of
        /// exactly one. For example, 0.6 gives "1 unit", -0.7 gives "-1 unit", and 2.5 gives "2
        /// units" because Math.Round rounds halves to even.
        /// </summary>
        static string Units(double units) => Math.Abs(Math.Round(units)) == 1 ? $"{Math.Round(units)} unit" : $"{Math.Round(units)} units";

        /// <summary>
        /// The server's date is read as a DateTimeOffset and only its calendar date is kept,
        /// dropping the time and the offset.
        /// </summary>
        static DateTime Day(JsonNode date) => date.GetValue<DateTimeOffset>().Date;
    }
}
