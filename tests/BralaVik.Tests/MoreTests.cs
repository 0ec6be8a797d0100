/*
 * Runs the More tab on a test phone: switching between the customer's two accounts and checking
 * that home, usage and bills follow, sending feedback signed in and as a guest, the contacts shown
 * to a prepaid customer, and the settings pages and app reset. Server traffic is checked through
 * TestServer.Log, hand-offs to the dialer and launcher through DeviceActions.
 */
using System;
using System.Globalization;
using System.Linq;
using BralaVik.Services;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// The More tab: switching account, feedback, contact us and settings.
    /// </summary>
    public class MoreTests : AppTests
    {
        /// <summary>
        /// Switches away and back, ending on the first account, which the last assertion checks
        /// through SessionInfo.PrimaryAccountNumber.
        /// </summary>
        [Fact]
        public void SwitchAccount_HomeUsageAndBillsFollowTheChosenAccount()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            Tab("More");
            Tap("Accounts");
            Assert.Contains("7 Marri Court, Karratha WA 6714", Screen());
            Tap("405218 / Olivia Harper");
            Assert.Contains("You have successfully switched accounts", Screen());
            Answer("Ok");

            // The MilaTro account: its address, its bill period (its last statement was 14 days
            // ago) and the MilaTro tabs.
            var home = Screen();
            Assert.Contains("Account 405218", home);
            Assert.Contains("7 Marri Court, Karratha WA 6714", home);
            Tab("Usage");
            var usage = Screen();
            // Allowance and Plan show on Usage for the switched account, and Allowance is gone
            // after switching back.
            Assert.Contains("Allowance", usage);
            Assert.Contains("Plan", usage);
            Tab("Bills");
            // The period start depends on each account's last statement, 14 or 20 days ago, so it
            // is derived from today.
            Assert.Contains(Period(14), Screen());

            Tab("More");
            Tap("Accounts");
            Tap("201456 / Olivia Harper");
            Answer("Ok");
            Assert.Contains("Account 201456", Screen());
            Tab("Usage");
            Assert.DoesNotContain("Allowance", Screen());
            Tab("Bills");
            Assert.Contains(Period(20), Screen());
            Assert.Equal("201456", SessionInfo.PrimaryAccountNumber);
        }

        /// <summary>
        /// The first day of the current bill period, which began with the last statement.
        /// </summary>
        static string Period(int lastStatementDaysAgo) =>
            DateTime.Today.AddDays(-lastStatementDaysAgo).ToString("d MMMM", CultureInfo.InvariantCulture);

        [Fact]
        public void Feedback_WithAHighRating_IsSentAndOffersTheStoreReview()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            Tab("More");
            // Rating and pickers are set by value; topic 2 is expected to send the compliment
            // topic checked below.
            Enter("SfRating", "5");
            Enter("Choose a feedback topic", "2");
            Enter("Choose a sub-topic", "1");
            Enter("editor", "Quick and easy to use");
            Tap("Submit");
            Assert.Contains("review in the app store", Screen());
            // The last feedback line from this user holds the JSON body that was sent.
            var sent = TestServer.Log.Last(line => line.StartsWith("feedback from " + Olivia));
            Assert.Contains("\"StarRating\":5", sent);
            Assert.Contains("\"SelectedTopic\":\"Give us a compliment\"", sent);
            Assert.Contains("\"CommentEditor\":\"Quick and easy to use\"", sent);
            // Declining the store review closes the prompt.
            Answer("No");
        }

        [Fact]
        public void Feedback_EmptyOrWithALowRating_SendsNothingOrOffersNoReview()
        {
            using var main = TestPhone.Main();
            // Not signed in, so feedback is sent as a guest.
            Tab("More");
            Tap("Submit");
            Assert.Contains("Please select a feedback topic, sub-topic and enter a comment", Screen());
            Answer("Ok");
            // An empty form sends nothing to the server.
            Assert.DoesNotContain(TestServer.Log, line => line.StartsWith("feedback from a guest"));

            Enter("SfRating", "2");
            Enter("Choose a feedback topic", "3");
            Enter("Choose a sub-topic", "1");
            Enter("editor", "The usage chart is slow");
            Tap("Submit");
            var screen = Screen();
            // A rating of 2 is still sent but offers no store review.
            Assert.DoesNotContain("review in the app store", screen);
            Assert.Contains(TestServer.Log, line => line.StartsWith("feedback from a guest") && line.Contains("\"StarRating\":2"));
        }

        [Fact]
        public void ContactUs_ShowsThePrepaidContacts_ThatDialOrMail()
        {
            using var main = TestPhone.Main();
            // A prepaid customer, so only prepaid contacts are listed.
            LogIn(Liam, LiamPassword);
            Tab("More");
            Tap("Contact us");
            var contacts = Screen();
            Assert.Contains("Prepaid enquiries", contacts);
            Assert.Contains("Faults and emergencies", contacts);
            Assert.DoesNotContain("Residential enquiries", contacts);
            Tap("1800 737 036");
            Tap("enquiries@...");
            Screen();
            // The dialer gets the number without spaces; mail opens through a mailto link.
            Assert.Contains("[dialer] 1800737036", DeviceActions);
            Assert.Contains("[launcher] mailto:enquiries@energy-retailer.example", DeviceActions);
        }

        [Fact]
        public void Settings_ShowTheServersPages_AndResetTheApp()
        {
            using var main = TestPhone.Main();
            LogIn(Olivia, OliviaPassword);
            // A stored credential lets the reset be seen to clear the PIN.
            LocalSettings.Credentials = "kept PIN";
            Tab("More");
            Tap("Settings");
            Tap("FAQs");
            Assert.Contains("How do I read my bill?", Screen());
            _phone.Execute("back");
            Tap("T&Cs");
            // The terms load as a PDF of non-zero size.
            Assert.Matches(@"SfPdfViewer: document: [1-9]\d* bytes", Screen());
            _phone.Execute("back");
            Tap("Privacy\nPolicy");
            Assert.Contains("We collect personal information", Screen());
            _phone.Execute("back");

            var calls = TestServer.Log.Count;
            Tap("Reset app");
            Answer("Ok");
            // After the reset and sync the user is logged out, has no PIN and the config is
            // fetched again.
            WaitForSync();
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
            Assert.False(LocalSettings.HasPIN);
            // A fresh install fetches its configuration again.
            Assert.Contains(TestServer.Log.Skip(calls), line => line.Contains("/main/config/get"));
            var home = Screen();
            // On failure the message appends the tracked crash errors and their properties to
            // explain a missing guest home screen.
            Assert.True(home.Contains("Register to access extra features"), home + string.Join("\n", Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Select(e => e.Key.Message + " " + e.Key.InnerException?.Message + " " + string.Join(";", e.Value.Select(v => v.Key + "=" + v.Value)))));
        }
    }
}
