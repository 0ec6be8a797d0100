/*
 * Drives the running app through its Pay and Bills tabs and checks each screen against what the
 * server itself answers for the same calls. Each test takes the main thread with TestPhone.Main
 * and usually signs in. It taps tabs and tiles by their on-screen descriptions, then compares the
 * settled screen text with figures fetched through Post or Get. TestServer.Log serves as the
 * record of calls: a test notes its count before acting and looks only at the lines after it, so
 * traffic from sign-in and sync is ignored. Helpers at the end format money the way the screens do
 * and pull out the last notification setting sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BralaVik.Components;
using BralaVik.Models;
using BralaVik.PageModels;
using BralaVik.Pages;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Bills and payments of the credit customer: the projected bill and its SMS alert, bills and
    /// statements, the balance and transactions, paying by card, payment plans, and paying another
    /// account. Expected figures come from the server's own answers.
    /// </summary>
    public class BillsTests : AppTests
    {
        /// <summary>
        /// Account number of the signed-in credit customer; the server's answers can hold several
        /// accounts, so it picks this customer's rows out of them.
        /// </summary>
        const string OliviaAccount = "201456";

        /// <summary>
        /// Three numbers typed on the verify page lead to three destinations: the customer's own
        /// account opens PayPowerPage with the number shown, the second opens BuyPowerPage, and the
        /// third opens the web pay page. Going back after each returns to the verify page for the
        /// next number.
        /// </summary>
        [Fact]
        public void VerifyAccount_LeadsToPayNowBuyPowerOrTheWebPayPage()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            Tab("Pay");
            Tap("Other account");

            Verify(OliviaAccount);
            Assert.IsType<PayPowerPage>(_phone.Settle().Page);
            Assert.Contains("Account number on your bill\n  " + OliviaAccount, Screen());
            _phone.Execute("back");

            Verify("302789");
            Assert.IsType<BuyPowerPage>(_phone.Settle().Page);
            _phone.Execute("back");

            // Another customer's postpaid account is paid on the web page, its reference filled in.
            Verify("201876");
            var web = _phone.Settle();
            Assert.Contains("/main/web/PayNow", web.Text);
            // Asks the server for the account's payment reference without signing in; the web
            // view's script must contain that same value in single quotes.
            var reference = (string)Post("/billing/account/verify", new { AccountNumber = "201876" }, signedIn: false)["PaymentReference"];
            Assert.Contains($"'{reference}'", ((HybridWebView)web.WebView).Javascript);
        }

        /// <summary>
        /// Five digits are refused on the page itself, and the log after the mark must hold no
        /// account/verify call. An unknown six-digit number is refused with a dialog, and after Ok
        /// the app stays on AccountVerifyPage.
        /// </summary>
        [Fact]
        public void VerifyAccount_AShortOrUnknownNumber_IsRefused()
        {
            using var main = TestPhone.Main();
            Tab("Pay");
            Tap("Continue as guest");
            // Marks the log here, so the check below sees only calls made by the first Verify.
            var calls = TestServer.Log.Count;

            Verify("20145");
            Assert.Contains("Account number must be 6 digits", Screen());
            Assert.DoesNotContain(TestServer.Log.Skip(calls), l => l.Contains("account/verify"));

            Verify("999999");
            Assert.Contains("Please choose a valid account", Screen());
            Answer("Ok");
            Assert.IsType<AccountVerifyPage>(_phone.Settle().Page);
        }

        /// <summary>
        /// The screen is compared with the forecast's first entry in the page's formats: the
        /// estimate with no decimals, current spend in whole dollars, spend per day with two
        /// decimals, and the cycle dates as day and month name.
        /// </summary>
        [Fact]
        public void ProjectedBill_ShowsTheForecastAndSavesTheSmsAlert()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var forecast = Post("/usage/stats/forecast", new { AccountNumber = OliviaAccount })[0];
            double estimate = (double)forecast["CycleEndSpendEstimate"];
            var end = (DateTime)forecast["CycleEndDate"];

            Tab("Bills");
            Tap("Projected bill");
            var screen = Screen();
            Assert.Contains($"Projected bill\n  ${estimate:F0}", screen);
            Assert.Contains($"current spend\n  ${(double)forecast["CurrentSpend"]:0}", screen);
            Assert.Contains($"spend per day\n  ${(double)forecast["SpendPerDay"]:0.00}", screen);
            Assert.Contains($"{(DateTime)forecast["CycleStartDate"]:d MMMM}\n   - \n  {end:d MMMM}", screen);
            // Days left count from today's midnight and are truncated, so an end 10.5 days after
            // it shows 10 days to go.
            Assert.Contains($"{(end - DateTime.Today).Days} days to go", screen);

            // The threshold is the rounded estimate plus 50, which puts it above the projection;
            // an estimate of 212.6 gives 213 + 50 = 263.
            var threshold = Math.Round(estimate) + 50;
            var calls = TestServer.Log.Count;
            Enter("Amount", threshold.ToString(CultureInfo.InvariantCulture));
            Tap("Save");
            Assert.Contains("We'll send you an SMS when your projected bill reaches that amount", Screen());
            Answer("Ok");
            // The setting is read back from the server log as JSON, so the test checks what was
            // actually sent and not only the confirmation text.
            var setting = JsonNode.Parse(SettingSent(calls));
            Assert.Equal("BillPrediction", (string)setting["NotificationType"]);
            Assert.True((bool)setting["Active"]);
            Assert.Equal(threshold.ToString(CultureInfo.InvariantCulture), (string)setting["Value"]);
            Assert.Equal(OliviaAccount, (string)setting["AccountNumber"]);

            // Turning the alert off again is sent too, which leaves the customer as found.
            calls = TestServer.Log.Count;
            // Taps the first view described as switch to turn the alert off; that sends a second
            // setting, this time with Active false.
            _phone.Settle().Items.First(i => i.Description == "switch").Tap();
            Answer("Ok");
            Assert.False((bool)JsonNode.Parse(SettingSent(calls))["Active"]);
        }

        /// <summary>
        /// 50 sits exactly at the minimum but under the projection, so the page warns and still
        /// offers Save. 49 falls under the minimum, and Save disappears.
        /// </summary>
        [Fact]
        public void ProjectedBill_AThresholdUnderTheMinimumOrTheProjection_IsFlagged()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            Tab("Bills");
            Tap("Projected bill");

            Enter("Amount", "50");
            var atMinimum = Screen();
            Assert.DoesNotContain("Minimum amount is $50", atMinimum);
            Assert.Contains("Projected bill has exceeded this amount", atMinimum);
            Assert.Contains("[ Save ]", atMinimum);

            // Saved, the amount under the projection marks the Home tab's projected bill tile.
            Tap("Save");
            // The save is followed by two dialogs, each closed with Ok.
            Answer("Ok");
            Answer("Ok");
            Tab("Home");
            _phone.Settle();
            // With a threshold below the projection saved, the Home tile titled Projected bill is
            // flagged as an alert.
            Assert.True(Tiles().First(t => t.TitleLeft == "Projected bill").IsAlert);
            Tab("Bills");
            Tap("Projected bill");
            // Turns the alert off again before trying the next amount.
            _phone.Settle().Items.First(i => i.Description == "switch").Tap();
            Answer("Ok");

            Enter("Amount", "49");
            var underMinimum = Screen();
            Assert.Contains("Minimum amount is $50", underMinimum);
            Assert.DoesNotContain("[ Save ]", underMinimum);
        }

        /// <summary>
        /// The tiles that the Home tab's headlines are built from.
        /// </summary>
        IEnumerable<QuickSummaryModel> Tiles() =>
            Descendants(_app.MainPage).Select(e => e.BindingContext).OfType<WelcomePageModel>().First().QuickSummaryViewModel.QuickSummaryList;

        /// <summary>
        /// The chart holds the six newest statements, oldest first. Each label is month/year and
        /// the closing balance with up to three decimals and no trailing zeros, so 120.50 shows as
        /// 120.5. The list underneath holds every statement, newest first.
        /// </summary>
        [Fact]
        public void Bills_ShowTheLastSixBillsAndOpenAStatement()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var statements = Post("/billing/statement/get", new { }).AsArray()
                .Where(s => (string)s["AccountNumber"] == OliviaAccount)
                .OrderByDescending(s => (DateTime)s["StatementDate"]).ToList();

            Tab("Bills");
            Tap("Bills");
            var screen = Screen();
            var chart = statements.Take(6).Reverse().Select(s =>
                $"{(DateTime)s["StatementDate"]:MM/yyyy}: {((double)s["CloseBalance"]).ToString("0.###", CultureInfo.InvariantCulture)}");
            // Reads the chart labels from the screen text, where each one follows a closing
            // bracket; their order must match as well as their values.
            Assert.Equal(chart, Regex.Matches(screen, @"\] (\d\d/\d{4}: [\d.]+)").Select(m => m.Groups[1].Value));
            var list = string.Join("", statements.Select(s => $"Bill issued  {(DateTime)s["StatementDate"]:dd/MM/yyyy}"));
            Assert.Equal(list, string.Join("", Regex.Matches(screen, @"Bill issued  \S+").Select(m => m.Value)));

            // Tapping the first item opens the newest statement, whose PDF text must carry its
            // statement id and the account number.
            _phone.Settle().Items.First(i => i.Description == "item").Tap();
            var pdf = PdfOnShow();
            Assert.Contains($"(Statement {(long)statements[0]["StatementId"]}   Account {OliviaAccount})", pdf);
        }

        /// <summary>
        /// The sign of the balance picks the heading: a negative balance reads Account in credit
        /// and goes through Money, so -12.5 shows as $12.50 CR.
        /// </summary>
        [Fact]
        public void Balance_ShowsTheTotalOwingAndTheTransactions()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var balance = (double)Post("/billing/balance", new { }).AsArray().Single(b => (string)b["AccountNumber"] == OliviaAccount)["Balance"];
            var transactions = Post("/billing/transactions", new { }).AsArray().Where(t => (string)t["AccountNumber"] == OliviaAccount).ToList();

            Tab("Bills");
            Tap("Balance");
            var screen = Screen();
            Assert.Contains((balance < 0 ? "Account in credit\n  " : "Total owing\n  ") + Money(balance), screen);
            // Payments made today may take 15 minutes to appear; all before them are listed.
            var expected = transactions
                .Where(t => ((DateTimeOffset)t["TransactionDate"]).LocalDateTime < DateTime.Today)
                .Select(t => $"{((DateTimeOffset)t["TransactionDate"]).LocalDateTime:dd/MM/yyyy}\n    {(string)t["Description"]}\n    {Money((double)t["Amount"])}");
            // Each list row is three indented lines after an item marker. Rows dated today are
            // dropped on the screen side too, so both sequences cover the same days.
            var shown = Regex.Matches(screen, @"\] item\n    (.*\n    .*\n    .*)").Select(m => m.Groups[1].Value)
                .Where(t => !t.StartsWith(DateTime.Today.ToString("dd/MM/yyyy")));
            Assert.Equal(expected, shown);
        }

        /// <summary>
        /// Pays a small amount by card and follows it through the server log, the receipt screen
        /// and the balance.
        /// </summary>
        [Fact]
        public void PayBill_ByCard_GivesAReceiptAndLowersTheBalance()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var before = Balance();
            const double amount = 7.35;
            var calls = TestServer.Log.Count;

            Tab("Pay");
            Tap("Account " + OliviaAccount);
            Enter("amount", amount.ToString(CultureInfo.InvariantCulture));
            Tap("Next");
            Assert.Contains($"Amount ${amount:0.00}", Screen());
            Enter("Card number", "4111 1111 1111 1111");
            Tap("Submit");

            var receipt = Screen();
            // Exactly one payment line must appear after the mark. The receipt number in that line
            // is the one the receipt screen must show.
            var paid = TestServer.Log.Skip(calls).Single(l => l.StartsWith("payment "));
            Assert.Contains($"${amount:0.00} to {OliviaAccount} by Visa 411111******1111", paid);
            Assert.Contains("Payment confirmation number\n  " + Regex.Match(paid, @"receipt (\d+)").Groups[1].Value, receipt);
            Assert.Contains("Payment method\n  Visa 411111******1111", receipt);
            Assert.Contains($"Total payment amount\n  ${amount:0.00}", receipt);

            var after = Balance();
            // The balance is compared rounded to cents: a balance of 100.00 before should read
            // 92.65 after.
            Assert.Equal(Math.Round(before - amount, 2), after);
            Tap("Finished");
            Tab("Bills");
            Tap("Balance");
            Assert.Contains("Total owing\n  " + Money(after), Screen());
        }

        /// <summary>
        /// The limits come from /payment/config through an unsigned GET, so the test holds the same
        /// values the app loads.
        /// </summary>
        [Fact]
        public void PayBill_AnAmountOutsideTheLimits_IsRefused()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var config = Get("/payment/config");
            // As on a restart: the stored limits are read before any payment config was loaded.
            ConfigInfo.PaymentConfig = null;
            ConfigInfo.ReadFromDb();
            var calls = TestServer.Log.Count;

            Tab("Pay");
            Tap("Account " + OliviaAccount);
            var min = (double)config["MinimalPaymentAmountPostPaid"];
            // Enters one cent under the minimum, then one cent over the maximum; a minimum of 5.00
            // is tried as 4.99. Each amount is refused on the page, the app stays on PayPowerPage,
            // and no postpaid/pay call is made.
            Enter("amount", (min - 0.01).ToString("0.00", CultureInfo.InvariantCulture));
            Tap("Next");
            Assert.Contains($"Minimum amount is ${min:0.00}", Screen());

            var max = (double)config["MaximumPaymentAmountPostPaid"];
            Enter("amount", (max + 0.01).ToString("0.00", CultureInfo.InvariantCulture));
            Tap("Next");
            Assert.Contains($"Maximum amount is ${max:0.00}", Screen());

            Assert.IsType<PayPowerPage>(_phone.Settle().Page);
            Assert.DoesNotContain(TestServer.Log.Skip(calls), l => l.Contains("postpaid/pay"));
        }

        /// <summary>
        /// Instalments are compared in the server's order. Each row shows the due date as day,
        /// month name and year, the fixed label Payment arrangement, and the amount in Money's
        /// format.
        /// </summary>
        [Fact]
        public void Plans_ListTheArrangementsInstalments()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            var arrangement = Post("/billing/payment/arrangements", new { })["PaymentArrangements"].AsArray()
                .Single(a => (string)a["AccountNumber"] == OliviaAccount);

            Tab("Pay");
            Tap("Plans");
            var screen = Screen();
            var expected = arrangement["StandardPayments"].AsArray().Select(p =>
                $"{(DateTime)p["DueDate"]:d MMMM yyyy}\n    Payment arrangement\n    {Money((double)p["Amount"])}");
            var shown = Regex.Matches(screen, @"\] item\n    (.*\n    .*\n    .*)").Select(m => m.Groups[1].Value);
            Assert.Equal(expected, shown);
        }

        /// <summary>
        /// Types the account number on the verify page and taps Next.
        /// </summary>
        void Verify(string accountNumber)
        {
            Enter("account number", accountNumber);
            Tap("Next");
        }

        /// <summary>
        /// The JSON of the last notification setting the server received since the log had
        /// <paramref name="calls"/> lines.
        /// </summary>
        static string SettingSent(int calls)
        {
            // Takes only setting lines for the signed-in credit customer, and the last of them,
            // the newest one sent; the JSON starts at the line's first brace.
            var line = TestServer.Log.Skip(calls).LastOrDefault(l => l.StartsWith("notification setting of " + Olivia));
            Assert.True(line != null, "no notification setting reached the server");
            return line.Substring(line.IndexOf('{'));
        }

        /// <summary>
        /// Matches the screens' format: thousands separator, two decimals, sign dropped and CR
        /// added when negative. 1234.5 gives $1,234.50 and -12.5 gives $12.50 CR.
        /// </summary>
        static string Money(double amount) =>
            "$" + Math.Abs(amount).ToString("#,0.00", CultureInfo.InvariantCulture) + (amount < 0 ? " CR" : "");

        /// <summary>
        /// The balance as the server reports it at the time of the call; it is read again after
        /// paying to see the change.
        /// </summary>
        static double Balance() =>
            (double)Post("/billing/balance", new { }).AsArray().Single(b => (string)b["AccountNumber"] == OliviaAccount)["Balance"];

        /// <summary>
        /// The server's answer to a call, made as the credit customer unless <paramref name="signedIn"/> is false.
        /// </summary>
        static JsonNode Post(string path, object body, bool signedIn = true) =>
            TestServer.Ask(signedIn ? Olivia : null, OliviaPassword, path, body);

        /// <summary>
        /// Unsigned GET against the server's base URL that blocks until the whole body is read,
        /// then parses it as JSON.
        /// </summary>
        static JsonNode Get(string path)
        {
            using var client = new HttpClient();
            return JsonNode.Parse(client.GetStringAsync(TestServer.Url + path).GetAwaiter().GetResult());
        }
    }
}
