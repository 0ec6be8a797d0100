/*
 * Drives the app's Outages tab through the test phone and checks each screen against the test
 * server's own data. The areas covered are the outage list with its search and my-area switch, an
 * outage's detail, the map's pins and the claim page, the fault-report dial numbers and online
 * form, the tips by category, and the emergency link. Each test holds TestPhone.Main() for its
 * whole run and moves through the app with the tab, tap and enter helpers of AppTests. It then
 * reads the rendered screen as text. Heading, Pin and AssertShows build the expected strings from
 * the same JSON the server serves, so the assertions follow the data rather than fixed values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Outages: the list and its filter, an outage's detail and the map, fault reports, tips and
    /// the emergency page.
    /// </summary>
    public class OutagesTests : AppTests
    {
        [Fact]
        public void Outages_ListsTheServersOutages_FoundBySearchOrByMyArea()
        {
            using var main = TestPhone.Main();
            Tab("Outages");
            var list = Screen();
            // The count line gives shown and total outages; before any filter both must equal the
            // server's count.
            Assert.Contains($"Showing {Outages.Count} out of {Outages.Count}", list);
            Assert.All(Outages, o => Assert.Contains(Heading(o), list));
            Assert.DoesNotContain("Outages in my area only", list);

            // Single needs exactly one Karratha outage, and the search "kar" is then expected to
            // leave only that one on the list.
            var karratha = Outages.Single(o => (string)o["ServiceArea"] == "Karratha");
            Enter("Search by location or region", "kar");
            var found = Screen();
            Assert.Contains($"Showing 1 out of {Outages.Count}", found);
            Assert.Contains(Heading(karratha), found);
            Assert.All(Outages.Where(o => o != karratha), o => Assert.DoesNotContain(Heading(o), found));
            // Clearing the search makes the my-area step start from the full list again.
            Enter("Search by location or region", "");

            LogIn(Liam, LiamPassword);
            // Liam's areas come from every property of every account on his customer record, so an
            // outage counts as his when its ServiceArea is any one of them.
            var areas = TestServer.Data["customers"].AsArray().Single(c => (string)c["UserName"] == Liam)["Accounts"].AsArray()
                .SelectMany(a => a["Properties"].AsArray()).Select(p => (string)p["Area"]).ToList();
            Tab("Outages");
            Tap("Outages");
            // The first visit may lay a tutorial over the page, which would hide the switch.
            CloseTutorial();
            Enter("switch", "on");
            var mine = Screen();
            foreach (var outage in Outages)
            {
                // Checks both directions at once: an outage in one of his areas must be shown, and
                // any other must be hidden.
                Assert.Equal(areas.Contains((string)outage["ServiceArea"]), mine.Contains(Heading(outage)));
            }
            Enter("switch", "off");
            var all = Screen();
            Assert.All(Outages, o => Assert.Contains(Heading(o), all));
        }

        [Fact]
        public void OutageDetailAndMap_ShowTheOutage_PinsAtTheOutages_AndMakeAClaim()
        {
            using var main = TestPhone.Main();
            // FixInHours must be present, since AssertShows derives the expected restoration time
            // from it.
            var unplanned = Outages.First(o => (string)o["OutageType"] == "Unplanned" && o["FixInHours"] != null);
            Tab("Outages");
            Tap("Outages");
            // Picks the list cell whose printed text holds the outage's heading and taps it.
            _phone.Settle().Items.First(i => i.Target is Xamarin.Forms.ViewCell cell && Contains(cell, Heading(unplanned))).Tap();
            var detail = Screen();
            AssertShows(unplanned, detail, "Estimated restoration");
            Assert.Contains(Pin(unplanned), detail);
            Tap("Make a claim");
            var claim = Screen();
            Assert.Contains($"web page: {TestServer.Url}/main/web/MakeAClaim", claim);
            Assert.Contains((string)TestServer.Data["pages"]["MakeAClaim"]["Body"], claim);

            // The first back returns to the detail and the second to the list, where "Show map"
            // is.
            _phone.Execute("back");
            _phone.Execute("back");
            Tap("Show map");
            var map = Screen();
            Assert.All(Outages, o => Assert.Contains(Pin(o), map));
            var planned = Outages.First(o => (string)o["OutageType"] == "Planned");
            // A pin is found by the text Pin builds, so outages whose coordinates agree to three
            // decimals could not be told apart here.
            Tap(Pin(planned));
            var pinned = Screen();
            Assert.Contains("Type: Planned outage", pinned);
            AssertShows(planned, pinned, "End");
        }

        [Fact]
        public void ReportFault_DialsTheContactsNumbers_AndSendsTheOnlineReport()
        {
            using var main = TestPhone.Main();
            var contacts = TestServer.Data["contacts"].AsArray();
            // Returns the Value of the first contact whose lowercased name contains the word, as
            // the number expected at the dialer.
            string Number(string name) => (string)contacts.First(c => ((string)c["Name"]).ToLower().Contains(name))["Value"];
            Tab("Outages");
            Tap("Report fault");
            // The "Call us" buttons are taken in screen order: the first must dial emergencies and
            // the second streetlights.
            var calls = _phone.Settle().Items.Where(i => i.Description.EndsWith("Call us")).ToList();
            Assert.Equal(new[] { "[dialer] " + Number("emergencies") }, Opened(() => calls[0].Tap()));
            Assert.Equal(new[] { "[dialer] " + Number("streetlights") }, Opened(() => calls[1].Tap()));

            Tap("Report online");
            Assert.Contains($"web page: {TestServer.Url}/main/web/ReportAFault", Screen());
            Enter("Message", "Streetlight out at 12 Banksia Street");
            Tap("Send");
            // The reference is "E" followed by digits, and the server's log line for this report
            // must begin with that same reference.
            var reference = Regex.Match(Screen(), @"Thank you\. Your reference is (E\d+)\.");
            Assert.True(reference.Success, Screen());
            Assert.Contains(TestServer.Log, line => line.StartsWith($"ReportAFault {reference.Groups[1].Value}: ")
                && line.Contains("Streetlight out at 12 Banksia Street"));
        }

        [Fact]
        public void OutageTips_ShowTheServersCategoriesAndTheirTips()
        {
            using var main = TestPhone.Main();
            var tips = TestServer.Data["outageTips"];
            Tab("Outages");
            Tap("Tips");
            // Categories are opened in their Order, checked, and left again with back before the
            // next one.
            foreach (var category in tips["OutageTipCategories"].AsArray().OrderBy(c => (int)c["Order"]))
            {
                Tap((string)category["Name"]);
                var screen = Screen();
                Assert.Contains((string)category["Name"], screen);
                var bodies = tips["OutageTips"].AsArray()
                    .Where(t => (string)t["OutageTipCategoryId"] == (string)category["OutageTipCategoryId"])
                    .OrderBy(t => (int)t["Order"]).Select(t => (string)t["Body"]).ToList();
                // Each tip body is printed on the line after an "item" marker, so the captured
                // texts must equal the category's tips in order and in count.
                Assert.Equal(bodies, Regex.Matches(screen, @"\] item\n\s+(.+)").Select(m => m.Groups[1].Value));
                _phone.Execute("back");
            }
        }

        [Fact]
        public void EmergencyPage_OpensTheConfiguredPage()
        {
            using var main = TestPhone.Main();
            Tab("Outages");
            Tap("Emergency WA");
            Assert.Equal(new[] { $"[browser] (in app) {TestServer.Url}/main/web/EmergencyWA" }, Opened(() => Tap("Official website")));
        }

        /// <summary>
        /// The server's outages (their fix times lie ahead while the tests run).
        /// </summary>
        static readonly List<JsonNode> Outages = TestServer.Data["outages"].AsArray().ToList();

        /// <summary>
        /// An outage with OutageType "Planned" in ServiceArea "Karratha" gives "Planned outage -
        /// Karratha", matching the list's cell text.
        /// </summary>
        static string Heading(JsonNode outage) => $"{outage["OutageType"]} outage - {outage["ServiceArea"]}";

        /// <summary>
        /// Invariant culture keeps a dot as the decimal sign, and "0.###" keeps at most three
        /// decimals and drops trailing zeros: 115.50 prints as "115.5".
        /// </summary>
        static string Pin(JsonNode outage) =>
            $"pin at {((double)outage["CenterLatitude"]).ToString("0.###", CultureInfo.InvariantCulture)}, {((double)outage["CenterLongitude"]).ToString("0.###", CultureInfo.InvariantCulture)}";

        /// <summary>
        /// Compares against the text the phone's printer renders for the element.
        /// </summary>
        bool Contains(Xamarin.Forms.Element element, string text) => _phone.Printer.TextOf(element).Contains(text);

        /// <summary>
        /// An outage's place, customers and the time from its start to its end, as the server gives them.
        /// </summary>
        static void AssertShows(JsonNode outage, string screen, string end)
        {
            Assert.Contains($"Location: {outage["ServiceArea"]}", screen);
            Assert.Contains($"Affected customers: {outage["CustomersAffected"]}", screen);
            // A time is two non-space tokens and am or pm, read later as day/month/two-digit year
            // and hour.minutes.
            var start = Regex.Match(screen, @"Start: (\S+ \S+ [ap]m)");
            var fix = Regex.Match(screen, end + @": (\S+ \S+ [ap]m)");
            Assert.True(start.Success && fix.Success, screen);
            // Only the span is compared: a start at 9.30 am and an end at 1.30 pm on the same day
            // pass when FixInHours is 4.
            Assert.Equal(TimeSpan.FromHours((double)outage["FixInHours"]), Time(fix) - Time(start));
        }

        static DateTime Time(Match match) =>
            DateTime.ParseExact(match.Groups[1].Value, "dd/MM/yy h.mm tt", CultureInfo.InvariantCulture);

        void CloseTutorial()
        {
            // Taps only when the tutorial's button is shown, so the test works whether or not the
            // tutorial was seen before.
            if (Screen().Contains("[ Got it ]"))
            {
                Tap("Got it");
            }
        }

        /// <summary>
        /// What the phone opens (dialer, browser) while <paramref name="act"/> runs.
        /// </summary>
        string[] Opened(Action act)
        {
            // Counting before act means only the actions it adds are returned; Screen() lets the
            // app settle first, so actions that happen late are still caught.
            var before = DeviceActions.Count;
            act();
            Screen();
            return DeviceActions.Skip(before).ToArray();
        }
    }
}
