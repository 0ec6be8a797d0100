using System;
using System.Linq;
using BralaVik.Actions;
using BralaVik.Pages;
using BralaVik.Phone.Platform;
using BralaVik.Phone.Screen;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// The real App, started on the phone's platform part against the back end stand-in.
    /// </summary>
    public class AppTests
    {
        static App _app;
        readonly PhoneConsole _phone;

        public AppTests()
        {
            using var main = TestPhone.Main();
            TestServer.Ensure();
            _phone = new PhoneConsole(System.IO.TextWriter.Null) { Quiet = TimeSpan.FromMilliseconds(600) };
            _phone.Printer.Overlays.Add((Element)DependencyInjectionManager.Resolve<IPopUpService>());
            if (_app == null)
            {
                LocalSettings.ServerUrl = TestServer.Url + "/main/";
                _app = new App();
                PhonePlatform.Start(_app);
                PhonePlatform.Loop.RunUntil(() => (_app.MainPage as NavigationPage)?.RootPage is MainNavigationPage, TimeSpan.FromSeconds(60));
            }
        }

        string Screen() => _phone.Settle(TimeSpan.FromSeconds(10)).Text;

        void Tap(string label)
        {
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            var item = shot.Items.First(i => i.Description != null && i.Description.EndsWith(label));
            item.Tap();
        }

        void LogIn(string user, string password)
        {
            var login = LoginAction.SetIdentityAndLoadEssentialData(user, password, false);
            TestPhone.Await(login);
            Assert.True(login.Result);
        }

        void LogOut() => TestPhone.Await(DataSyncService.GetInstance().Logout());

        [Fact]
        public void Start_ShowsTheHomeTab()
        {
            using var main = TestPhone.Main();
            Assert.IsType<MainNavigationPage>(((NavigationPage)_app.MainPage).RootPage);
            var screen = Screen();
            Assert.Contains("Home", screen);
            Assert.Contains("Outages", screen);
        }

        [Fact]
        public void Tabs_FollowTheLoginStateAndTheContractType()
        {
            using var main = TestPhone.Main();
            Tap("Usage");
            var loggedOut = Screen();
            Assert.Contains("[ Register ]", loggedOut);
            Assert.Contains("Bills", loggedOut);

            LogIn("liam.nguyen@example.com", "Prepay#2024");
            Tap("Usage");
            var usage = Screen();
            Assert.Contains("Appliances", usage);
            Assert.DoesNotContain("Email usage", usage);
            Tap("Buy");
            var buy = Screen();
            Assert.Contains("Receipts", buy);
            Assert.Contains("Account 302789", buy);
            LogOut();

            LogIn("olivia.harper@example.com", "Sunshine1!");
            if (Screen().Contains("Ok, got it"))
            {
                Tap("Ok, got it");
            }
            Tap("Usage");
            var creditUsage = Screen();
            Assert.Contains("Email usage", creditUsage);
            Assert.Matches(@"Total Usage [1-9]", creditUsage);
            Tap("Pay");
            var pay = Screen();
            Assert.Contains("Plans", pay);
            Assert.DoesNotContain("Receipts", pay);
            LogOut();
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void Outages_ListsTheServersOutages()
        {
            using var main = TestPhone.Main();
            Tap("Outages");
            var outages = Screen();
            Assert.Contains("Greenfield", outages);
            Assert.Contains("Planned", outages);
        }

        [Fact]
        public void PinLogin_WithCredentialsTheServerRefuses_ReportsAMismatch()
        {
            using var main = TestPhone.Main();
            var login = LoginAction.SetIdentityAndLoadEssentialData("ava.thompson@example.com", "wrong", false);
            Assert.Contains("The email or password you entered is incorrect", Screen());
            _phone.Execute("Ok");
            var error = Assert.ThrowsAny<Exception>(() => TestPhone.Await(login));
            Assert.Equal("Credentials mismatch", error.Message);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void EveryPageAndComponent_LoadsItsXaml()
        {
            using var main = TestPhone.Main();
            var types = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Where(t => (t.Namespace == "BralaVik.Pages" && typeof(Page).IsAssignableFrom(t))
                    || (t.Namespace == "BralaVik.Components" && typeof(View).IsAssignableFrom(t)))
                .ToList();
            Assert.True(types.Count > 80);
            foreach (var type in types)
            {
                Assert.NotNull(Activator.CreateInstance(type));
            }
        }
    }
}
