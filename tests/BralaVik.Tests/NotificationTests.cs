using System;
using System.Linq;
using BralaVik.Actions;
using BralaVik.Phone.Platform;
using BralaVik.Services;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Notifications: the pop-ups of those needing acknowledgement, the history behind the bell and
    /// a notification's detail.
    /// </summary>
    public class NotificationTests : AppTests
    {
        const string Chloe = "chloe.bennett@example.com";

        [Fact]
        public void PopUp_ShowsANotificationNeedingAcknowledgement_Once()
        {
            using var main = TestPhone.Main();
            // Chloe signs in only here: the server keeps an acknowledgement for good.
            var login = LoginAction.SetIdentityAndLoadEssentialData(Chloe, "Notice#42", false);
            TestPhone.Await(login);
            Assert.True(login.Result);
            WaitForSync();
            var popUp = Screen();
            Assert.Single(_app.MainPage.Navigation.ModalStack);
            Assert.Contains("Meter replacement", popUp);
            Assert.Contains("31 Tuart Road,", popUp);
            Tap("Ok, got it");
            Assert.DoesNotContain("Meter replacement", Screen());
            Assert.Empty(_app.MainPage.Navigation.ModalStack);
            Assert.True(Acknowledged(Chloe, "Notice#42", "N-1201"));

            // Two more notification refreshes (as on push notifications) fetch her notifications again.
            PushNotificationArrives();
            PushNotificationArrives();
            Assert.Empty(_app.MainPage.Navigation.ModalStack);
            Assert.DoesNotContain("Ok, got it", Screen());
        }

        [Fact]
        public void Bell_ListsFiltersAndShowsTheNotifications_AndMarksThemRead()
        {
            using var main = TestPhone.Main();
            LogIn(Ava, AvaPassword);
            PushNotificationArrives();
            Assert.True(Navigation.HasUnreadNotifications);
            Tap("<icon f0f3>");
            var all = Screen();
            Assert.Contains("Showing 3 out of 3 (3 unread)", all);
            Assert.Contains("Hot afternoon ahead", all);
            Assert.Contains("Peak allowance exceeded", all);
            Assert.Contains("Your new bill is ready", all);

            TapWhere("Show all notifications");
            Answer("Usage notifications");
            var usage = Screen();
            Assert.Contains("Showing 2 out of 3 (3 unread)", usage);
            Assert.DoesNotContain("Your new bill is ready", usage);

            TapWhere("item");
            var detail = Screen();
            Assert.Contains("Notification details", detail);
            Assert.Contains("Pre-cool your home before 4pm to stay within your peak allowance.", detail);
            _phone.Execute("back");
            Assert.Contains("Showing 2 out of 3 (2 unread)", Screen());

            Tap("as read");
            Assert.Matches(@"Showing 2 out of 3\s", Screen());
            Assert.False(Navigation.HasUnreadNotifications);
        }

        /// <summary>
        /// The app handles a push notification: it refreshes its notifications (and outages).
        /// </summary>
        void PushNotificationArrives()
        {
            ((NotificationService)NotificationService.GetInstance()).HandleReceivedPushNotification();
            WaitForSync();
        }

        /// <summary>
        /// Whether the server has the customer's notification as acknowledged (its own answer).
        /// </summary>
        static bool Acknowledged(string user, string password, string notification) =>
            TestServer.Ask(user, password, "/notification/history", new { DeviceId = "tests" })["Notifications"].AsArray()
                .Single(n => (string)n["Id"] == notification)["AcknowledgementDateTime"] != null;
    }
}
