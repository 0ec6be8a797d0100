using System;
using System.Linq;
using BralaVik.Pages;
using BralaVik.Services;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Start-up, the tabs, the Home dashboard, the slide-out and the tutorials.
    /// </summary>
    public class StartTests : AppTests
    {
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
            Tab("Usage");
            var loggedOut = Screen();
            Assert.Contains("[ Register ]", loggedOut);
            Assert.Contains("Bills", loggedOut);

            LogIn(Liam, LiamPassword);
            Tab("Usage");
            var usage = Screen();
            Assert.Contains("Appliances", usage);
            Assert.DoesNotContain("Email usage", usage);
            Tab("Buy");
            var buy = Screen();
            Assert.Contains("Receipts", buy);
            Assert.Contains("Account 302789", buy);
            LogOut();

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
        public void EveryPageAndComponent_LoadsItsXaml()
        {
            using var main = TestPhone.Main();
            var types = typeof(App).Assembly.GetTypes()
                .Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                // A second main page would take the app's navigation over from the one on show.
                .Where(t => t != typeof(MainNavigationPage))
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
