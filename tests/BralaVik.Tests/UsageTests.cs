/*
 * Checks the Usage tab's pages by asking the test server the same questions the app asks and
 * comparing the screen text with figures derived from those answers. Property, Plan and Readings
 * fetch the server's data, and Readings keys each reading by its timestamp so that charts can be
 * checked point by point. On the screen side, Series parses the rendered series lines into value
 * strings. AssertSeries and AssertChart format the expected numbers with F, so both sides compare
 * as the same text. Date pickers, number boxes and tappable items are found on a settled
 * screenshot before each interaction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using BralaVik.Helpers;
using BralaVik.Phone.Platform;
using BralaVik.Phone.Screen;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// The Usage tab: the usage charts, the MilaTro dashboard, plan and allowance, e-mailing the
    /// usage, the appliance calculator and the energy tips. Expected figures come from the server's
    /// own answers to the calls the app makes.
    /// </summary>
    public class UsageTests : AppTests
    {
        /// <summary>
        /// The account whose forecast supplies the bill period.
        /// </summary>
        const string OliviaAccount = "201456";

        [Fact]
        public void UsageCharts_ShowTheServersReadingsForEachPeriod()
        {
            using var main = TestPhone.Main();
            var today = DateTime.Today;
            // The usage calls are keyed by the consumer number of the first property.
            var consumer = (string)Property(Olivia, OliviaPassword)["ConsumerNumber"];
            // All three resolutions are fetched through separate server sign-ins before the app
            // signs in, so the expected readings are the server's own answers.
            var hourly = Readings(Olivia, OliviaPassword, consumer, "Hourly");
            var daily = Readings(Olivia, OliviaPassword, consumer, "Daily");
            var monthly = Readings(Olivia, OliviaPassword, consumer, "Monthly");
            var cycle = TestServer.Ask(Olivia, OliviaPassword, "/usage/stats/forecast", new { AccountNumber = OliviaAccount })[0];
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Usage");

            // Daily opens on yesterday's hours; the arrows move a day back and forth.
            var yesterday = today.AddDays(-1);
            // The arguments are the period label as a whole line, yesterday's 24 hour starts, and
            // 0 as the value expected for an hour without a reading.
            AssertChart(Screen(), yesterday.ToString("d MMMM yyyy"), Hours(yesterday), hourly, 0);
            Tap("<icon f053>");
            AssertChart(Screen(), today.AddDays(-2).ToString("d MMMM yyyy"), Hours(today.AddDays(-2)), hourly, 0);
            Tap("<icon f054>");
            AssertChart(Screen(), yesterday.ToString("d MMMM yyyy"), Hours(yesterday), hourly, 0);

            // Yearly plots twelve monthly points, from 1 January of this year, under the year as
            // its label.
            Enter("Period", "Yearly");
            var january = new DateTime(today.Year, 1, 1);
            AssertChart(Screen(), today.ToString("yyyy"), Enumerable.Range(0, 12).Select(m => january.AddMonths(m)), monthly, 0);

            Enter("Period", "Bill");
            // The number of bill points is read from the screen and must at least reach yesterday.
            // For example, a cycle that started ten days ago needs ten points, from the start date
            // through yesterday.
            var start = (DateTime)cycle["CycleStartDate"];
            var screen = Screen();
            var shown = Series(screen, 0).Count;
            Assert.True(shown >= (today - start).Days, "the bill chart ends before today:\n" + screen);
            // Here a missing day is expected as NaN, not 0; F turns NaN into "NaN", which these
            // charts must show for a day without a reading.
            AssertChart(screen, $"{start:d MMMM} - {(DateTime)cycle["CycleEndDate"]:d MMMM}", Days(start, shown), daily, double.NaN);

            // On the 1st the month just ended is shown.
            Enter("Period", "Monthly");
            // The month is taken from yesterday's date, so on the 1st it is the previous month.
            // For example, on 1 March the chart shows February and its 28 or 29 days.
            var month = new DateTime(today.AddDays(-1).Year, today.AddDays(-1).Month, 1);
            screen = Screen();
            AssertChart(screen, month.ToString("MMMM yyyy"), Days(month, DateTime.DaysInMonth(month.Year, month.Month)), daily, double.NaN);
            // Series 1 holds last year's days: as many as this month has, starting on the 1st of
            // the same month a year earlier.
            AssertSeries(screen, 1, Days(month.AddYears(-1), DateTime.DaysInMonth(month.Year, month.Month)), daily, double.NaN);

            Enter("Period", "Weekly");
            // (DayOfWeek + 6) % 7 counts the days since Monday. For example, Sunday (0) gives 6
            // and Wednesday (3) gives 2, so the week runs from Monday to Sunday.
            var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            screen = Screen();
            AssertChart(screen, $"{monday:d MMMM} - {monday.AddDays(6):d MMMM}", Days(monday, 7), daily, double.NaN);
            AssertSeries(screen, 1, Days(monday.AddYears(-1), 7), daily, double.NaN);
        }

        [Fact]
        public void DailyArrows_StepThroughTheLast30DaysUpToYesterday()
        {
            using var main = TestPhone.Main();
            var today = DateTime.Today;
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Usage");
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            Assert.Matches(Line(today.AddDays(-1).ToString("d MMMM yyyy")), shot.Text);
            // On yesterday, neither a later-day arrow nor a Today button is offered.
            Assert.False(Offers(shot, "tap <icon f054>") || Offers(shot, "button Today"), "a later day is offered:\n" + shot.Text);

            // The arrow item is taken once and tapped 29 times, with a short loop run between taps
            // rather than a full settle, which moves the chart from yesterday (day 1) to 30 days
            // ago.
            var left = shot.Items.First(i => i.Description == "tap <icon f053>");
            for (var day = 2; day <= 30; day++)
            {
                left.Tap();
                PhonePlatform.Loop.RunFor(TimeSpan.FromMilliseconds(50));
            }
            shot = _phone.Settle(TimeSpan.FromSeconds(10));
            Assert.Matches(Line(today.AddDays(-30).ToString("d MMMM yyyy")), shot.Text);
            // Thirty days back, no earlier-day arrow is offered.
            Assert.False(Offers(shot, "tap <icon f053>"), "an earlier day is offered:\n" + shot.Text);

            // Today returns straight to yesterday, the latest day the chart shows.
            Tap("Today");
            shot = _phone.Settle(TimeSpan.FromSeconds(10));
            Assert.Matches(Line(today.AddDays(-1).ToString("d MMMM yyyy")), shot.Text);
            Assert.False(Offers(shot, "tap <icon f054>"), "a later day is offered:\n" + shot.Text);
        }

        [Fact]
        public void MilaTroDashboard_ShowsTodaysHoursAgainstTheAllowance()
        {
            using var main = TestPhone.Main();
            var now = DateTime.Now;
            var property = Property(Ava, AvaPassword);
            // The peak allowance comes from the plan whose code matches the property's plan code.
            var allowance = (double)Plan(Ava, AvaPassword, (string)property["PlanCode"])["MilaTro"]["PeakAllowance"];
            var hourly = Readings(Ava, AvaPassword, (string)property["ConsumerNumber"], "Hourly");
            LogIn(Ava, AvaPassword);
            Tab("Usage");
            Tap("MilaTro");
            var screen = Screen();
            // The dashboard's Type chooses which of three lines is expected; any type other than
            // onpeak or offpeak is taken as peak-free.
            var state = (string)TestServer.Ask(Ava, AvaPassword, "/billing/milatro/dashboard")[0]["Type"];

            AssertShows(screen, $"Allowance: {allowance} unit");
            AssertShows(screen, state switch
            {
                "onpeak" => $" of {allowance} units used this hour",
                "offpeak" => "No allowance monitoring during off-peak",
                _ => "No allowance monitoring during peak-free",
            });
            // The hours so far; the running hour is the dashboard's own figure.
            var bars = Series(screen, 1);
            // Series 1 is the hourly bars and series 2 the amounts over the allowance; series 0 is
            // not checked here.
            var exceeded = Series(screen, 2);
            Assert.Equal(24, bars.Count);
            for (var hour = 0; hour < 24; hour++)
            {
                // Only finished hours are compared with the server's readings. The running hour is
                // not checked here, though its bar still counts in the total.
                if (hour < now.Hour)
                {
                    // A finished hour with no reading makes the dictionary lookup throw.
                    var usage = hourly[now.Date.AddHours(hour)].Usage;
                    var peak = hour >= (int)property["PeakHourStart"] && hour < (int)property["PeakHourEnd"];
                    Assert.Equal(F(usage), bars[hour]);
                    // For a peak hour over the allowance, the whole usage is expected, not only
                    // the excess; otherwise 0 is expected. For example, 3.2 units in a peak hour
                    // against an allowance of 2 expects "3.2". Peak hours include the start hour
                    // and exclude the end hour.
                    Assert.Equal(F(peak && usage > allowance ? usage : 0), exceeded[hour]);
                }
                else if (hour > DateTime.Now.Hour)
                {
                    // Hours after the current one have no usage yet and must show 0.
                    Assert.Equal("0", bars[hour]);
                }
            }
            // The total is summed from the bars as shown, parsed with the same invariant culture F
            // uses, and rounded to whole units. The trailing space keeps 12 from matching 123.
            AssertShows(screen, string.Format("Today's usage: {0:0} ", bars.Sum(b => double.Parse(b, CultureInfo.InvariantCulture))));
        }

        [Fact]
        public void MilaTroPlan_ShowsThePlansFigures()
        {
            using var main = TestPhone.Main();
            var plan = Plan(Ava, AvaPassword, (string)Property(Ava, AvaPassword)["PlanCode"]);
            var milaTro = plan["MilaTro"];
            LogIn(Ava, AvaPassword);
            Tab("Usage");
            Tap("Plan");
            var screen = Screen();
            AssertShows(screen, (string)milaTro["DisplayName"]);
            AssertShows(screen, $"{(double)milaTro["PeakAllowance"]} unit");
            // The annual payment keeps two decimals, while the monthly payment uses the default
            // double format.
            AssertShows(screen, $"${(double)milaTro["AnnualPayment"]:0.00} per year");
            AssertShows(screen, $"${(double)milaTro["MonthlyPayment"]} per month");
            AssertShows(screen, $"${(double)plan["FixedCharge"]:0.00} per day");
            // The charge per unit is multiplied by 100 to give cents; for example, 0.25 is
            // expected as "25 cents per unit".
            AssertShows(screen, $"{(double)plan["VariableCharge"] * 100} cents per unit");
        }

        [Fact]
        public void MilaTroAllowance_ListsTheLedgerNewestFirstAndTheDiscountLevel()
        {
            using var main = TestPhone.Main();
            var ledger = TestServer.Ask(Ava, AvaPassword, "/billing/milatro/ledger")[0];
            LogIn(Ava, AvaPassword);
            Tab("Usage");
            Tap("Allowance");
            var screen = Screen();

            // There is one face per discount level, in their Order: a happy face if the level is
            // active and a sad face if not. Icon turns the glyph into the text the screen uses for
            // it.
            var faces = ledger["Discounts"].AsArray().OrderBy(d => (int)d["Order"])
                .Select(d => Icon((bool)d["Active"] ? StyleSheetValues.FontIcons.HappyFace : StyleSheetValues.FontIcons.SadFace));
            // Under the faces, the server's message for this month's breach state.
            var state = (string)TestServer.Data["strings"]["AllowanceState_" + (string)ledger["BreachState"]];
            // The whole block must match as one string, each face on its own line indented two
            // spaces, so a missing or reordered face fails.
            AssertShows(screen, "Your current allowance\n" + string.Concat(faces.Select(f => $"  {f}\n")) + $"  {state}\n");
            // Each list item is read as the word on its first line, the date, and the whole line
            // that follows, the description.
            var rows = Regex.Matches(screen, @"\[\d+\] item\n +(\S+)\n +(.+)\n").Select(m => m.Groups[1].Value + " " + m.Groups[2].Value);
            // The rows are compared in the server's own order, with dd/MM/yyyy dates, so the page
            // must keep that order.
            Assert.Equal(ledger["Ledger"].AsArray().Select(e => $"{(DateTime)e["DateTime"]:dd/MM/yyyy} {(string)e["Description"]}"), rows);
        }

        [Fact]
        public void EmailUsage_SendsTheChosenDatesToTheServer()
        {
            using var main = TestPhone.Main();
            var consumer = (string)Property(Olivia, OliviaPassword)["ConsumerNumber"];
            var from = DateTime.Today.AddDays(-40);
            var to = DateTime.Today.AddDays(-10);
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Email usage");
            // Dates are typed as yyyy-MM-dd: the start into the first picker, then the end into
            // the second.
            DatePickers()[0].Type(from.ToString("yyyy-MM-dd"));
            DatePickers()[1].Type(to.ToString("yyyy-MM-dd"));
            Tap("Submit");
            AssertShows(Screen(), "The usage information you requested has been sent to your registered email");
            Answer("Ok");
            // The server logs the consumer, the dates and the recipient of the sent usage;
            // AssertLogged waits for that exact line.
            AssertLogged($"usage of {consumer} from {from:yyyy-MM-dd} to {to:yyyy-MM-dd} sent to {Olivia}");
        }

        [Fact]
        public void EmailUsage_HoldsTheDatesWithinTheLast180DaysUpToYesterday()
        {
            using var main = TestPhone.Main();
            var consumer = (string)Property(Olivia, OliviaPassword)["ConsumerNumber"];
            var today = DateTime.Today;
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Email usage");
            // The earliest date on offer is 180 days before today.
            AssertShows(Screen(), $"You can request your usage data from {today.AddDays(-180):dd/MM/yyyy}");

            // A start after the end takes the end along.
            DatePickers()[1].Type(today.AddDays(-20).ToString("yyyy-MM-dd"));
            // The end is set to 20 days ago first, so a start of 10 days ago comes after it and
            // moves the end along with it, giving two equal dates.
            DatePickers()[0].Type(today.AddDays(-10).ToString("yyyy-MM-dd"));
            Assert.Equal(new[] { today.AddDays(-10), today.AddDays(-10) }, Dates());

            // Dates outside the range are held at its ends, so the server gets only those.
            DatePickers()[0].Type(today.AddDays(-200).ToString("yyyy-MM-dd"));
            // A start 200 days back is held at 180 days and an end of today is held at yesterday,
            // which is what the logged line expects.
            DatePickers()[1].Type(today.ToString("yyyy-MM-dd"));
            Tap("Submit");
            AssertShows(Screen(), "sent to your registered email");
            Answer("Ok");
            AssertLogged($"usage of {consumer} from {today.AddDays(-180):yyyy-MM-dd} to {today.AddDays(-1):yyyy-MM-dd} sent to {Olivia}");
        }

        [Fact]
        public void ApplianceCalculator_SharesFollowWattsQuantityAndHours()
        {
            using var main = TestPhone.Main();
            // Appliance help is asked without a sign-in, with a null user and password.
            var help = TestServer.Ask(null, null, "/main/help/appliances");
            // The appliance is looked up by its Id; First throws if the server lists no such
            // appliance.
            JsonNode Appliance(string id) => help["Appliances"].AsArray().First(a => (string)a["Id"] == id);
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Appliances");
            // After Reset, the chart must show each category's default percentage, in category
            // Order.
            Tap("Reset");
            Assert.Equal(help["ApplianceCategories"].AsArray().OrderBy(c => (int)c["Order"]).Select(c => F((double)c["DefaultEnergyPercent"])),
                Series(Screen(), 0));

            // Two air conditioners for 6 hours, and one television for its default time.
            TapOn<ApplianceList>(list => list.ApplianceKeyString == "AirConditioner");
            Tap("Add");
            // The number boxes are quantity, wattage, hours and minutes in that order, so 2 goes
            // into quantity and 6 into hours, and wattage and minutes keep their defaults.
            NumberEntries()[0].Type("2");
            NumberEntries()[2].Type("6");
            Tap("Done");
            TapOn<ApplianceList>(list => list.ApplianceKeyString == "Television");
            Tap("Add");
            Tap("Done");
            var airConditioner = Appliance("AirConditioner");
            var television = Appliance("Television");
            // kWh per day is quantity × watts × hours / 1000, where hours are the 6 typed plus the
            // default minutes past whole hours. For example, 90 default minutes add 0.5, giving
            // 6.5 hours.
            var cooling = 2 * (double)airConditioner["DefaultWattage"] * (6 + (double)airConditioner["DefaultMinutesUsedPerDay"] % 60 / 60) / 1000;
            // The television keeps its default amount and minutes. For example, one set of 100 W
            // used for 240 minutes gives 100 × 240 / 60 / 1000 = 0.4 kWh.
            var entertainment = (double)television["DefaultAmount"] * (double)television["DefaultWattage"] * (double)television["DefaultMinutesUsedPerDay"] / 60 / 1000;
            var total = cooling + entertainment;
            // Both shares are percentages of the combined kWh, formatted with F just as the
            // chart's points are.
            Assert.Equal(new[] { F(cooling * 100 / total), F(entertainment * 100 / total) }, Series(Screen(), 0));

            // Selecting a segment shows its kWh per day in the middle.
            Tap("point Entertainment: " + F(entertainment * 100 / total));
            // Collapsing whitespace lets the name and the kWh figure compare as one phrase,
            // whatever whitespace the screen puts between them.
            AssertShows(Regex.Replace(Screen(), @"\s+", " "), $"Entertainment {entertainment:0.00} kWh per day");
            // Reset again leaves the calculator at its defaults.
            Tap("Reset");
        }

        [Fact]
        public void Tips_ShowEachCategorysApplianceTipsForTheContract()
        {
            using var main = TestPhone.Main();
            var help = TestServer.Ask(null, null, "/main/help/appliances");
            var tips = TestServer.Ask(null, null, "/main/help/energytips").AsArray();
            // The contract type of the first property decides which tips apply.
            var contract = (string)Property(Olivia, OliviaPassword)["ContractType"];
            LogIn(Olivia, OliviaPassword);
            Tab("Usage");
            Tap("Tips");
            foreach (var category in help["ApplianceCategories"].AsArray())
            {
                TapOn<ApplianceCategory>(c => c.Id == (string)category["Id"]);
                var screen = Screen();
                // The appliances of this category are matched by their CategoryType against the
                // category's Id.
                var appliances = help["Appliances"].AsArray().Where(a => (string)a["CategoryType"] == (string)category["Id"]).ToList();
                // A tip applies when it is for one of these appliances and for this account's
                // contract type.
                var forTheContract = tips.Where(t => appliances.Any(a => (string)a["Id"] == (string)t["ApplianceType"]) && (string)t["ContractType"] == contract).ToList();
                AssertShows(screen, $"{category["Name"]} tips");
                // Every tip for these appliances is checked: an applicable tip must show with its
                // appliance's name, and any other tip's body must be absent.
                foreach (var tip in tips.Where(t => appliances.Any(a => (string)a["Id"] == (string)t["ApplianceType"])))
                {
                    if (forTheContract.Contains(tip))
                    {
                        AssertShows(screen, (string)appliances.First(a => (string)a["Id"] == (string)tip["ApplianceType"])["Name"]);
                        AssertShows(screen, (string)tip["Body"]);
                    }
                    else
                    {
                        Assert.DoesNotContain((string)tip["Body"], screen);
                    }
                }
                // The empty message must show exactly when no tip applies.
                Assert.Equal(forTheContract.Count == 0, screen.Contains("No tips available for this appliance"));
                // Going back returns to the category list for the next category.
                _phone.Execute("back");
            }
        }

        // ----- the server's answers -----

        readonly record struct Reading(double Usage, double Buyback);

        /// <summary>
        /// The property of the customer's account that the app opens on after a sign-in (the first).
        /// </summary>
        static JsonNode Property(string user, string password) => TestServer.Ask(user, password, "/billing/account/get")[0]["Properties"][0];

        /// <summary>
        /// First throws when no plan has the code.
        /// </summary>
        static JsonNode Plan(string user, string password, string code) =>
            TestServer.Ask(user, password, "/billing/plan/get").AsArray().First(p => (string)p["PlanCode"] == code);

        /// <summary>
        /// Readings are keyed by the server's timestamps, so lookups by Hours or Days succeed only
        /// where a key equals the DateTime built there. ToDictionary throws on a duplicate
        /// timestamp, and a missing Buyback counts as 0.
        /// </summary>
        static Dictionary<DateTime, Reading> Readings(string user, string password, string consumer, string resolution) =>
            TestServer.Ask(user, password, "/usage/get", new { ConsumerNumber = consumer, Resolution = resolution })["UsageList"].AsArray()
                .ToDictionary(r => (DateTime)r["AggregateDate"], r => new Reading((double)r["Usage"], (double?)r["Buyback"] ?? 0));

        // ----- what the screen shows -----

        static void AssertShows(string screen, string text) => Assert.True(screen.Contains(text), $"\"{text}\" is not on the screen:\n{screen}");

        /// <summary>
        /// The 24 hour starts of a day, from midnight.
        /// </summary>
        static IEnumerable<DateTime> Hours(DateTime day) => Enumerable.Range(0, 24).Select(h => day.AddHours(h));

        static IEnumerable<DateTime> Days(DateTime first, int count) => Enumerable.Range(0, count).Select(d => first.AddDays(d));

        static bool Offers(ScreenShot shot, string description) => shot.Items.Any(i => i.Description == description);

        /// <summary>
        /// Values use the invariant culture with at most three decimals and no trailing zeros: 2.5
        /// gives "2.5", 1/3 gives "0.333" and 4.0 gives "4".
        /// </summary>
        static string F(double value) => value.ToString("0.###", CultureInfo.InvariantCulture);

        /// <summary>
        /// The text must fill a whole line, with only leading spaces allowed; (?m) makes ^ and $
        /// match at every line.
        /// </summary>
        static string Line(string text) => "(?m)^ *" + Regex.Escape(text) + "$";

        static string Icon(string glyph) => $"<icon {(int)glyph[0]:x}>";

        /// <summary>
        /// The values of the chart series number <paramref name="index"/> on the screen, in order.
        /// </summary>
        static List<string> Series(string screen, int index)
        {
            // A series line reads "series name: point, point, ..." and may be indented; the series
            // are numbered in screen order from 0.
            var series = Regex.Matches(screen, @"(?m)^ *series [^:]+: (.*)$");
            Assert.True(series.Count > index, "no chart series " + index + " on the screen:\n" + screen);
            // Each point is "label: value", and the value is taken after the last ": " with
            // trailing spaces and asterisks trimmed; for example, "Mon: 3.5 *" gives "3.5".
            return series[index].Groups[1].Value.Split(", ").Select(p => p.Substring(p.LastIndexOf(": ") + 2).TrimEnd(' ', '*')).ToList();
        }

        /// <summary>
        /// One chart series against the readings of its points; a point without a reading shows
        /// <paramref name="missing"/>.
        /// </summary>
        static void AssertSeries(string screen, int index, IEnumerable<DateTime> points, Dictionary<DateTime, Reading> readings, double missing)
        {
            // A point's expected text is its reading's usage, or missing when no reading has that
            // timestamp, and both sides are compared as F text.
            var expected = points.Select(p => readings.TryGetValue(p, out var r) ? F(r.Usage) : F(missing)).ToList();
            // The failure message gives the expected values together with the screen.
            Assert.True(expected.SequenceEqual(Series(screen, index)), $"series {index} should be {string.Join(", ", expected)}:\n{screen}");
        }

        /// <summary>
        /// The usage chart of a period: its label, the usage of each point and the totals of usage
        /// and buyback.
        /// </summary>
        static void AssertChart(string screen, string period, IEnumerable<DateTime> points, Dictionary<DateTime, Reading> readings, double missing)
        {
            // The points are materialised once, because they are enumerated several times below.
            points = points.ToList();
            Assert.Matches(Line(period), screen);
            AssertSeries(screen, 0, points, readings, missing);
            // The totals count only points with a reading, and each is rounded to a whole number
            // followed by a space, so 12 cannot match 123.
            var read = points.Where(readings.ContainsKey).Select(p => readings[p]).ToList();
            AssertShows(screen, string.Format("Total Usage {0:0} ", read.Sum(r => r.Usage)));
            AssertShows(screen, string.Format("Total RE Buyback {0:0} ", read.Sum(r => r.Buyback)));
        }

        /// <summary>
        /// The dates the date pickers on the screen hold.
        /// </summary>
        List<DateTime> Dates() =>
            Regex.Matches(Screen(), @"\] date: (\S+)").Select(m => DateTime.ParseExact(m.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToList();

        /// <summary>
        /// Waits up to five seconds for the exact line to appear in the server log, then asserts
        /// that it is there.
        /// </summary>
        static void AssertLogged(string line)
        {
            // RunUntil's result is not used; the assert after it decides.
            PhonePlatform.Loop.RunUntil(() => TestServer.Log.Contains(line), TimeSpan.FromSeconds(5));
            Assert.True(TestServer.Log.Contains(line), "the server did not print: " + line);
        }

        /// <summary>
        /// The date pickers in screen order; the tests take the first as the start and the second
        /// as the end.
        /// </summary>
        List<ScreenItem> DatePickers() => _phone.Settle(TimeSpan.FromSeconds(10)).Items.Where(i => i.Description == "date").ToList();

        /// <summary>
        /// The number boxes of the appliance being edited: quantity, wattage, hours, minutes.
        /// </summary>
        List<ScreenItem> NumberEntries() => _phone.Settle(TimeSpan.FromSeconds(10)).Items.Where(i => i.Description == "entry ").ToList();

        /// <summary>
        /// Taps the view that shows an item of type <typeparamref name="T"/> matching <paramref name="match"/>.
        /// </summary>
        void TapOn<T>(Func<T, bool> match)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            // An item matches when it has a tap action and the thing checked is a T that passes
            // match. The thing checked is the binding context when the target is a BindableObject
            // with one set, and otherwise the target itself.
            var item = shot.Items.FirstOrDefault(i => i.Tap != null && ((i.Target as BindableObject)?.BindingContext ?? i.Target) is T t && match(t));
            Assert.True(item != null, $"no {typeof(T).Name} to tap on the screen:\n{shot.Text}");
            item.Tap();
        }
    }
}
