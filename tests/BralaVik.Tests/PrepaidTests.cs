/*
 * These tests drive the prepaid customer's Buy and Balance flows through the app's screens, then
 * check what is shown against the test server's data file, its log lines and its own answers. Each
 * test first takes the phone's main thread, logs in as Liam, and moves around by tab and tap. The
 * shared helpers find Liam's account in the data and format money the way the screens print it.
 * They also force the meter balance sync before reading the Balance tab, so the credit figure
 * comes from a fresh server answer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BralaVik.Phone.Platform;
using BralaVik.Services;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// The prepaid customer's Buy and Balance tabs: buying power by card, the meter balance and the
    /// receipts.
    /// </summary>
    public class PrepaidTests : AppTests
    {
        /// <summary>
        /// Used to find the account in the server's data, to pick this account's payment lines from
        /// the log, and as the body of the direct balance call.
        /// </summary>
        const string LiamAccount = "302789";

        [Fact]
        public void BuyPower_ByCard_ShowsTheReceiptAndRaisesTheMeterCredit()
        {
            // Disposing at the end of the test hands the thread back to the test runner, so this
            // must come before any call that touches the app.
            using var main = TestPhone.Main();
            LogIn(Liam, LiamPassword);
            var before = CreditBalance();

            OpenBuyPower();
            Enter("enter amount", "25");
            Tap("Next");
            var card = Screen();
            Assert.Contains($"Account {LiamAccount} ({Account["AccountName"]})", card);
            Assert.Contains("Amount $25.00", card);
            Assert.Contains("field 'Card number': 4111 1111 1111 1111", card);
            Tap("Submit");
            Assert.Contains($"Thank you. $25.00 has been paid to account {LiamAccount}.", Screen());
            Tap("Pay now");

            var result = WaitFor("Thank you for your payment");
            // The log keeps growing across all tests in the run, so the last matching line is the
            // payment just made.
            var payment = TestServer.Log.Last(line => line.StartsWith("payment ") && line.Contains($" to {LiamAccount} "));
            Assert.Contains($"$25.00 to {LiamAccount} by Visa 411111******1111", payment);
            // A log line ending "receipt 4711" gives "4711", which must then appear on both the
            // result screen and the PDF.
            var receiptNumber = Regex.Match(payment, @"receipt (\d+)$").Groups[1].Value;
            Assert.Matches($@"Receipt number\s+{receiptNumber}\s+Account number\s+{LiamAccount}\s+Payment method\s+Visa 411111\*+1111", result);
            Assert.Matches(@"Meter credit amount\*\s+\$25\.00", result);
            Tap("Receipt");
            var pdf = PdfOnShow();
            Assert.Contains("Receipt number: " + receiptNumber, pdf);
            Assert.Matches(@"Amount paid: +\$ *25\.00", pdf);

            // Leaves the PDF view before CreditBalance switches back to the Balance tab.
            _phone.Execute("back");
            // Less at most an hour's use, which the server charges as each hour of today passes.
            Assert.InRange(CreditBalance() - before, 24.0, 25.001);
        }

        [Fact]
        public void BuyPower_AmountOutsideTheLimits_ShowsTheLimitAndStartsNoPayment()
        {
            using var main = TestPhone.Main();
            var limits = TestServer.Data["paymentConfig"];
            var min = (decimal)limits["MinimalPaymentAmountPrepaid"];
            var max = (decimal)limits["MaximumPaymentAmountPrepaid"];
            LogIn(Liam, LiamPassword);
            OpenBuyPower();
            var payments = PaymentsStarted();

            // With a minimum of 20, this enters "10.00".
            Enter("enter amount", Amount(min / 2));
            Tap("Next");
            var below = Screen();
            // Single rather than Contains, so the minimum message must appear exactly once.
            Assert.Single(Regex.Matches(below, Regex.Escape($"Minimum amount is ${Amount(min)}")));
            Assert.Contains("Payment amount", below);

            Enter("enter amount", Amount(max + 1));
            Tap("Next");
            var above = Screen();
            Assert.Contains($"Maximum amount is ${Amount(max)}", above);
            Assert.Contains("Payment amount", above);
            // An unchanged count means neither rejected amount reached the payment endpoint.
            Assert.Equal(payments, PaymentsStarted());
        }

        [Fact]
        public void MeterBalance_ShowsTheServersFigures()
        {
            using var main = TestPhone.Main();
            LogIn(Liam, LiamPassword);
            var before = ServerBalance();
            SyncMeterBalance();
            Tab("Balance");
            var screen = Screen();
            // Today's use is charged hour by hour: the app shows the answer of a moment in between.
            var now = ServerBalance();
            // The screen's figure lies between the two answers. If it shows now's balance followed
            // by a line break, now is used; otherwise before is.
            var server = screen.Contains(Money((double)now["AccountBalance"]) + "\n") ? now : before;

            Assert.Matches(Regex.Escape(Money((double)server["AccountBalance"])) + @"\s+Credit balance", screen);
            Assert.Contains($"(Cost in the past 24 hrs / <icon f05a> / {Money((double)server["PreviousDayCost"])})", screen);
            // The screen shows whole days, so 12.6 from the server is expected as 13.
            var days = Math.Round((double)server["DaysRemaining"]);
            Assert.Contains($"(Estimated days remaining / <icon f05a> / {days})", screen);
            Tap($"Estimated days remaining / <icon f05a> / {days}");
            Assert.Contains((string)TestServer.Data["strings"]["PrePaid_EstimatedDaysTooltip"], Screen());
            Answer("Ok");
        }

        [Fact]
        public void Receipts_ListThePurchasesNewestFirst_AndOpenTheirPdf()
        {
            using var main = TestPhone.Main();
            var prepaid = Account["Prepaid"];
            var amount = (double)prepaid["TopUpAmount"];
            // With 3 top-ups every 5 days, the dates are today less 14, 9 and 4 days, each at
            // 18:30.
            int topUps = (int)prepaid["TopUps"], every = (int)prepaid["TopUpEveryDays"];
            // The server's top-ups: every few days from the start of its window, at 6.30 pm.
            var dates = Enumerable.Range(0, topUps)
                .Select(i => DateTime.Today.AddDays(-topUps * every + i * every + 1).AddHours(18.5)).ToList();
            LogIn(Liam, LiamPassword);
            Tab("Buy");
            Tap("Receipts");
            var screen = Screen();

            // Each receipt row is the word item, then a date with a full month name and an am/pm
            // time with a dot, then a dollar amount.
            var shown = Regex.Matches(screen, @"item\s+(\d+ \w+ \d{4} \d+\.\d\d [ap]m)\s+(\$[\d,.]+)")
                .Select(m => (Date: DateTime.ParseExact(m.Groups[1].Value, "d MMMM yyyy h.mm tt", CultureInfo.InvariantCulture), Amount: m.Groups[2].Value))
                .ToList();
            // Ordering the parsed dates newest first must leave the list unchanged.
            Assert.Equal(shown.OrderByDescending(r => r.Date), shown);
            // Purchases made in this run come first.
            Assert.Equal(dates.AsEnumerable().Reverse().Select(d => (d, Money(amount))), shown.TakeLast(topUps));

            // The oldest receipt is the last in the list.
            _phone.Settle().Items.Last(i => i.Description == "item").Tap();
            var pdf = PdfOnShow();
            // The number is the top-up's date as yyMMdd, followed by the data's first receipt
            // number.
            Assert.Contains($"Receipt number: {dates[0]:yyMMdd}{(long)prepaid["FirstReceiptNumber"]}", pdf);
            Assert.Contains($"Date: {dates[0]:dd MMM yyyy HH:mm}", pdf);
            Assert.Contains($"Card: {prepaid["CardType"]} {prepaid["MaskedCardNumber"]}", pdf);
            Assert.Matches(@"Amount paid: +\$ *" + Regex.Escape(Amount((decimal)amount)), pdf);
        }

        /// <summary>
        /// Liam's prepaid account in the server's data.
        /// </summary>
        static readonly JsonNode Account = TestServer.Data["customers"].AsArray().SelectMany(c => c["Accounts"].AsArray())
            .Single(a => (string)a["AccountNumber"] == LiamAccount);

        /// <summary>
        /// Prints two decimals with no thousands separator, so 1500 gives "1500.00", matching the
        /// amount field and the limit messages.
        /// </summary>
        static string Amount(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Puts the sign before the dollar and groups thousands, so -1234.5 gives "-$1,234.50".
        /// </summary>
        static string Money(double amount) => (amount < 0 ? "-$" : "$") + Math.Abs(amount).ToString("#,0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// The Buy tab's amount page for the signed-in customer's own account.
        /// </summary>
        void OpenBuyPower()
        {
            Tab("Buy");
            Tap("Buy");
            Tap("Account " + LiamAccount);
        }

        /// <summary>
        /// The meter balance sync, as it runs every 15 minutes.
        /// </summary>
        static void SyncMeterBalance() =>
            TestPhone.Await(DataSyncServiceManager.GetInstance().ForceRefresh<PrepaidBalanceDataSyncService>());

        /// <summary>
        /// The credit balance on the Balance tab, once the meter balance is synced.
        /// </summary>
        double CreditBalance()
        {
            // Syncing first makes the tab show the server's current balance rather than whatever
            // was last cached.
            SyncMeterBalance();
            Tab("Balance");
            var screen = Screen();
            var match = Regex.Match(screen, @"(-?)\$([\d,]+\.\d\d)\s+Credit balance");
            Assert.True(match.Success, screen);
            // The sign is captured apart from the digits, so "-$1,234.50" gives -1234.5;
            // NumberStyles.Number accepts the comma.
            return (match.Groups[1].Value == "-" ? -1 : 1) * double.Parse(match.Groups[2].Value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Counts payment calls over the whole log, so it is only meaningful as a before and after
        /// comparison.
        /// </summary>
        int PaymentsStarted() => TestServer.Log.Count(line => line.Contains("POST /payment/prepaid "));

        /// <summary>
        /// The server's own answer to prepaid/balance for Liam's account, asked for outside the app.
        /// </summary>
        static JsonNode ServerBalance() => TestServer.Ask(Liam, LiamPassword, "/prepaid/balance", new { AccountNumber = LiamAccount });
    }
}
