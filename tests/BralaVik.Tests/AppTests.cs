using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BralaVik.Actions;
using BralaVik.Pages;
using BralaVik.PageModels;
using BralaVik.Phone.Platform;
using BralaVik.Phone.Screen;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// The real App, started once on the phone's platform part against the back end stand-in.
    /// Each test begins logged out on the Home tab, with no PIN, no dialog and no page pushed.
    /// </summary>
    public abstract class AppTests
    {
        protected const string Olivia = "olivia.harper@example.com";
        protected const string OliviaPassword = "Sunshine1!";
        protected const string Liam = "liam.nguyen@example.com";
        protected const string LiamPassword = "Prepay#2024";
        protected const string Ava = "ava.thompson@example.com";
        protected const string AvaPassword = "PeakSaver9";

        /// <summary>
        /// What the phone opened for the app: the dialer, browser, launcher and share sheet.
        /// </summary>
        protected static readonly ConcurrentQueue<string> DeviceActions = new ConcurrentQueue<string>();

        protected static App _app;
        protected readonly PhoneConsole _phone;

        protected AppTests()
        {
            using var main = TestPhone.Main();
            TestServer.Ensure();
            _phone = new PhoneConsole(System.IO.TextWriter.Null) { Quiet = TimeSpan.FromMilliseconds(600) };
            _phone.Printer.Overlays.Add((Element)DependencyInjectionManager.Resolve<IPopUpService>());
            if (_app == null)
            {
                LocalSettings.ServerUrl = TestServer.Url + "/main/";
                Xamarin.Essentials.DeviceStandIn.Output = DeviceActions.Enqueue;
                _app = new App();
                PhonePlatform.Start(_app);
                PhonePlatform.Loop.RunUntil(() => (_app.MainPage as NavigationPage)?.RootPage is MainNavigationPage, TimeSpan.FromSeconds(60));
                WaitForSync();
            }
            Reset();
        }

        /// <summary>
        /// Closes what an earlier test left open, logs out and forgets the PIN, and shows Home.
        /// </summary>
        void Reset()
        {
            for (var i = 0; i < 10 && (PhonePlatform.Dialogs.Top != null || _app.MainPage.Navigation.ModalStack.Count > 0); i++)
            {
                var dialog = PhonePlatform.Dialogs.Top;
                if (dialog != null)
                {
                    PhonePlatform.Dialogs.Answer(dialog, dialog.CancelIndex >= 0 ? dialog.CancelIndex : 0);
                }
                else
                {
                    TestPhone.Await(_app.MainPage.Navigation.PopModalAsync(false));
                }
                _phone.Settle(TimeSpan.FromSeconds(5));
            }
            TestPhone.Await(_app.MainPage.Navigation.PopToRootAsync(false));
            if (!(SessionInfo.UserInfo?.IsLoggedOut ?? true))
            {
                TestPhone.Await(DataSyncService.GetInstance().Logout(true));
            }
            LocalSettings.Credentials = null;
            // The pages are built anew for a logged-out phone with no PIN, and the slide-out hears
            // of it as the PIN page tells it, so that it offers Register again.
            TestPhone.Await(Navigation.OnLogout());
            MessagingCenter.Send<object>("UserLoggedOutMessage", "UserLoggedOutMessage");
        }

        /// <summary>
        /// Lets the app run until its background sync is over: the server has had no call for a while.
        /// </summary>
        protected static void WaitForSync()
        {
            for (int i = 0, calls = -1, quiet = 0; i < 60 && quiet < 3; i++)
            {
                PhonePlatform.Loop.RunFor(TimeSpan.FromMilliseconds(500));
                quiet = TestServer.Log.Count == calls ? quiet + 1 : 0;
                calls = TestServer.Log.Count;
            }
        }

        /// <summary>
        /// The main navigation page's model: tabs, slide-out and top bar.
        /// </summary>
        protected MainNavigationPageModel Navigation =>
            (MainNavigationPageModel)((NavigationPage)_app.MainPage).RootPage.BindingContext;

        protected string Screen() => _phone.Settle(TimeSpan.FromSeconds(10)).Text;

        /// <summary>
        /// Taps the first view on the screen whose description ends with <paramref name="label"/>.
        /// </summary>
        protected void Tap(string label) => TapFirst(description => description.EndsWith(label), label);

        /// <summary>
        /// Taps the first view on the screen whose description contains <paramref name="text"/>.
        /// </summary>
        protected void TapWhere(string text) => TapFirst(description => description.Contains(text), text);

        void TapFirst(Func<string, bool> matches, string label)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            var item = shot.Items.FirstOrDefault(i => i.Description != null && matches(i.Description));
            Assert.True(item != null, $"no \"{label}\" on the screen:\n{shot.Text}");
            item.Tap();
        }

        /// <summary>
        /// Taps the primary tab <paramref name="name"/> in the bar at the bottom.
        /// </summary>
        protected void Tab(string name)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            var item = shot.Items.LastOrDefault(i => i.Description != null && Regex.IsMatch(i.Description, "^tap <icon [0-9a-f]+> / " + name + "$"));
            Assert.True(item != null, $"no tab \"{name}\" on the screen:\n{shot.Text}");
            item.Tap();
        }

        /// <summary>
        /// Types into the first view on the screen whose description contains <paramref name="label"/>.
        /// </summary>
        protected void Enter(string label, string text)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            var item = shot.Items.FirstOrDefault(i => i.Type != null && i.Description != null && i.Description.Contains(label));
            Assert.True(item != null, $"no entry \"{label}\" on the screen:\n{shot.Text}");
            item.Type(text);
        }

        /// <summary>
        /// Answers the open alert, action sheet or pop-up with the button <paramref name="button"/>.
        /// </summary>
        protected void Answer(string button)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            Assert.True(shot.Dialog != null || PhonePlatform.Dialogs.Top != null, $"no dialog on the screen:\n{shot.Text}");
            _phone.Execute(button);
            // The app's pop-up hands the answer on only after its closing animation.
            PhonePlatform.Loop.RunFor(TimeSpan.FromMilliseconds(800));
        }

        /// <summary>
        /// Lets the app run until the screen shows <paramref name="text"/>.
        /// </summary>
        protected string WaitFor(string text)
        {
            PhonePlatform.Loop.RunUntil(() => _phone.Look().Text.Contains(text), TimeSpan.FromSeconds(45));
            var screen = Screen();
            Assert.True(screen.Contains(text), screen);
            return screen;
        }

        /// <summary>
        /// The text of the PDF document on show in the app's PDF viewer.
        /// </summary>
        protected string PdfOnShow()
        {
            WaitFor("SfPdfViewer: document");
            var viewer = Descendants(_phone.Settle().Page).OfType<SfPdfViewer>().Single();
            var stream = viewer.InputFileStream;
            stream.Position = 0;
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            stream.Position = 0;
            return Encoding.ASCII.GetString(copy.ToArray());
        }

        protected static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(element.LogicalChildren.OfType<Element>().SelectMany(Descendants));

        protected void LogIn(string user, string password)
        {
            var login = LoginAction.SetIdentityAndLoadEssentialData(user, password, false);
            PhonePlatform.Loop.RunUntil(() => login.IsCompleted || _phone.Look().Dialog != null, TimeSpan.FromSeconds(60));
            Assert.True(login.IsCompleted, "the sign-in waits on:\n" + Screen() + "\nthe app's errors:\n"
                + string.Join("\n", Microsoft.AppCenter.Crashes.Crashes.TrackedErrors.Select(e => e.Key.Message)));
            Assert.True(login.Result);
            // The sign-in returns once its essential data is in; the rest syncs after it.
            WaitForSync();
            // Notifications that need acknowledging pop up after a sign-in.
            for (var i = 0; i < 5 && Screen().Contains("Ok, got it"); i++)
            {
                Tap("Ok, got it");
            }
        }

        protected void LogOut() => TestPhone.Await(DataSyncService.GetInstance().Logout());
    }
}
