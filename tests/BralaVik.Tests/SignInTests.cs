/*
 * Runs the sign-in flows end to end against the test server. An account number branches into the
 * My Account login, the prepaid registration or the web registration, and the tests also cover the
 * login lockout, password reset, PIN set-up and PIN login, logging out, and the logged-out tab
 * prompts. Tests check the page in front through Shown, the session and PIN state through
 * SessionInfo and LocalSettings, and the server calls by reading TestServer.Log from a count taken
 * just before the action. Register, EnterPin and SetUpPin are short paths into the flows. SetUpPin
 * signs in on the server for real, while KeepAPin only stores credentials so the app sees a PIN as
 * present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaVik.Actions;
using BralaVik.Pages;
using BralaVik.Phone.Platform;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Registering, signing in, the PIN, logging out and the logged-out prompts.
    /// </summary>
    public class SignInTests : AppTests
    {
        /// <summary>
        /// The PIN that SetUpPin sets and confirms, and that the PIN login test enters.
        /// </summary>
        const string Pin = "2580";

        public SignInTests()
        {
            using var main = TestPhone.Main();
            // These pages answer from the local server at once; the pop-ups' slower close is
            // waited for in Answer.
            _phone.Quiet = TimeSpan.FromMilliseconds(300);
        }

        [Fact]
        public void Register_WithACreditAccountNumber_OpensTheMyAccountLogin()
        {
            using var main = TestPhone.Main();
            // This icon opens the slide-out, where Register, Log in and Log out are found.
            Tap("<icon f007>");
            Tap("Register");
            Assert.Contains("Enter your account number", Screen());
            Assert.IsType<StartPage>(Shown);

            // The log's length is taken before the number is entered, so only this lookup's calls
            // are searched below.
            var calls = TestServer.Log.Count;
            Enter("entry", "201456");
            Tap("Next");
            Assert.Contains("Enter your My Account details", Screen());
            Assert.IsType<LoginPage>(Shown);
            // The credit account's number leads the app to ask the server for its login mode
            // before showing the login page.
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/auth/loginmode"));
        }

        [Fact]
        public void Register_WithAPrepaidAccountNumber_OpensThePrepaidRegistration()
        {
            using var main = TestPhone.Main();
            Register("302789");
            Assert.Contains("Enter your full name", Screen());
            Assert.IsType<PrepaidRegisterPage>(Shown);
        }

        [Fact]
        public void Register_WithAnUnknownAccountNumber_ShowsAMessageAndGoesNoFurther()
        {
            using var main = TestPhone.Main();
            Register("999999");
            // Waits up to ten seconds for the server's refusal to come up as a dialog.
            var answer = _phone.Settle(TimeSpan.FromSeconds(10));
            Assert.NotNull(answer.Dialog);
            // The server's own reason, and the account number can be typed again.
            Assert.Contains("We couldn't find that account number.", answer.Text);
            Answer("Ok");
            Assert.IsType<StartPage>(Shown);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void Register_AnAccountWithoutMyAccount_RegistersOnTheServersWebPage()
        {
            using var main = TestPhone.Main();
            Register("201876");
            // The early return lets the test pass whichever test registers 201876 first, since the
            // server keeps the user for the rest of the run.
            if (Screen().Contains("Enter your My Account details"))
            {
                // Registered already, by another test of this run.
                return;
            }
            Assert.Contains("You need to register for My Account", Screen());
            Answer("Ok");
            Assert.Contains("Choose a user name and a password", Screen());
            Assert.IsType<InternalWebsitePage>(Shown);

            Enter("Account number", "201876");
            Enter("User name", "noah.wilson@example.com");
            Enter("Password", "Riverside7!");
            _phone.Execute("submit");
            Assert.Contains("You're registered", Screen());

            // The server now knows a My Account user for the account: the same number leads to its login.
            TestPhone.Await(_app.MainPage.Navigation.PopAsync(false));
            Tap("Next");
            Assert.Contains("Enter your My Account details", Screen());
        }

        [Fact]
        public void Login_WithGoodDetails_OpensThePinSetUp()
        {
            using var main = TestPhone.Main();
            Register("201456");
            var calls = TestServer.Log.Count;
            Enter("My Account email", Olivia);
            Enter("My Account password", OliviaPassword);
            Tap("Next");

            Assert.Contains("Choose a four digit PIN", Screen());
            Assert.IsType<PinPage>(Shown);
            // A log line ending in 200 shows that the server accepted the login, not only that the
            // app moved on.
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/auth/login") && l.EndsWith("200"));
        }

        [Fact]
        public void Login_WithAWrongPasswordThreeTimes_LocksTheUserName()
        {
            using var main = TestPhone.Main();
            Register("201456");
            // The same wrong details are sent three times: the first try gives a plain error, the
            // second a lockout warning, and the third the lockout, which returns to the main page
            // logged out.
            Enter("My Account email", "locked.out@example.com");
            Enter("My Account password", "wrong");
            Tap("Next");
            Assert.Contains("The email or password you entered is incorrect", Screen());
            Answer("Ok");

            // The fields keep their text, so tapping Next alone sends the same details again.
            Tap("Next");
            Assert.Contains("your access will be locked for 15 minutes if this happens again", Screen());
            Answer("Ok");
            Assert.IsType<LoginPage>(Shown);

            Tap("Next");
            Assert.Contains("Please try again in 15 minutes", Screen());
            Answer("Ok");
            Assert.IsType<MainNavigationPage>(Shown);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void PasswordReset_ShowsAndSendsTheServersForm()
        {
            using var main = TestPhone.Main();
            Register("201456");
            Tap("Password reset");
            Assert.Contains("we will email you a link to reset your password", Screen());
            Assert.IsType<InternalWebsitePage>(Shown);

            var calls = TestServer.Log.Count;
            Enter("User name", Olivia);
            _phone.Execute("submit");
            Assert.Contains($"If {Olivia} is registered, we have e-mailed a link", Screen());
            // A log line ending in 200 shows that the web form was posted and accepted.
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/web/MyAccountPasswordRecovery") && l.EndsWith("200"));
        }

        [Fact]
        public void PrepaidRegister_WithNameAndDateOfBirth_OpensThePinSetUp()
        {
            using var main = TestPhone.Main();
            Register("302789");
            var calls = TestServer.Log.Count;
            // The name is checked first and the date of birth next; a match on both leads to
            // preregistration, registration and a login.
            Enter("entry", "Liam Nguyen");
            Tap("Next");
            Enter("date", "1990-07-14");
            Tap("Next");

            Assert.Contains("Choose a four digit PIN", Screen());
            Assert.IsType<PinPage>(Shown);
            var log = TestServer.Log.Skip(calls).ToList();
            Assert.Contains(log, l => l.Contains("POST /main/auth/preregisterprepaid"));
            Assert.Contains(log, l => l.Contains("POST /main/auth/registerprepaid"));
            Assert.Contains(log, l => l.Contains("POST /main/auth/login") && l.EndsWith("200"));
        }

        [Fact]
        public void PrepaidRegister_ChecksEachDetailWithTheServer()
        {
            using var main = TestPhone.Main();
            Register("302789");
            // A name the server does not match ends the registration at once, back on the main
            // page.
            Enter("entry", "Liam Smith");
            Tap("Next");
            Assert.Contains("we couldn't verify your details", Screen());
            Answer("Ok");
            Assert.IsType<MainNavigationPage>(Shown);

            // A date of birth the server does not match moves on to the phone number.
            Register("302789");
            Enter("entry", "Liam Nguyen");
            Tap("Next");
            // This date does not match, and instead of ending the registration the app asks for a
            // phone number, which completes it.
            Enter("date", "1990-07-15");
            Tap("Next");
            Assert.Contains("Enter your phone number", Screen());
            Enter("entry", "0412 345 678");
            Tap("Next");
            Assert.Contains("Choose a four digit PIN", Screen());
        }

        [Fact]
        public void PinSetUp_WithMatchingPins_SignsInToHome()
        {
            using var main = TestPhone.Main();
            var calls = TestServer.Log.Count;
            SetUpPin();

            // 302789 is the prepaid account of Liam, whom SetUpPin signs in.
            Assert.Contains("Account 302789", Screen());
            Assert.IsType<MainNavigationPage>(Shown);
            Assert.False(SessionInfo.UserInfo.IsLoggedOut);
            Assert.True(LocalSettings.HasPIN);
            // Once the PIN is confirmed, the app fetches the personal details, which the server
            // must answer with 200.
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/auth/personaldetails") && l.EndsWith("200"));
        }

        [Fact]
        public void PinSetUp_WithPinsThatDoNotMatch_AsksForTheFirstAgain()
        {
            using var main = TestPhone.Main();
            // The PIN page is pushed without the user name and password that SetUpPin passes,
            // since only the mismatch check is exercised.
            TestPhone.Await(DependencyInjectionManager.Resolve<INavigationService>().PushAsync<PinPage>());
            EnterPin("1111");
            EnterPin("2222");
            Assert.Contains("The PINs you entered don't match", Screen());
            Answer("Ok");

            Assert.Contains("Choose a four digit PIN", Screen());
            Assert.False(LocalSettings.HasPIN);
        }

        [Fact]
        public void PinLogin_WithTheRightPin_SignsInToHome()
        {
            using var main = TestPhone.Main();
            SetUpPin();
            LogOut();
            Tap("<icon f007>");
            Tap("Log in");
            Assert.Contains("Enter your four digit PIN", Screen());

            var calls = TestServer.Log.Count;
            EnterPin(Pin);
            // The PIN login finishes asynchronously, so the test waits for both the main page and
            // a logged-in session.
            Assert.True(WaitUntil(() => Shown is MainNavigationPage && !SessionInfo.UserInfo.IsLoggedOut));
            Assert.Contains("Account 302789", Screen());
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/auth/login") && l.EndsWith("200"));
        }

        [Fact]
        public void PinLogin_WithAWrongPinThreeTimes_ForgetsThePinAndStartsRegistration()
        {
            using var main = TestPhone.Main();
            SetUpPin();
            LogOut();
            Tab("Usage");
            Tap("Log in");
            // Two wrong tries keep the PIN page and the stored PIN; the third, below, forgets the
            // PIN and starts the registration.
            for (var i = 0; i < 2; i++)
            {
                EnterPin("1234");
                Assert.Contains("Incorrect PIN", Screen());
                Answer("Ok");
                Assert.IsType<PinPage>(Shown);
                Assert.True(LocalSettings.HasPIN);
            }

            EnterPin("1234");
            Answer("Ok");
            Assert.Contains("Enter your account number", Screen());
            Assert.IsType<StartPage>(Shown);
            Assert.False(LocalSettings.HasPIN);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        [Fact]
        public void PinLogin_ForgotPin_ForgetsThePinAndStartsRegistration()
        {
            using var main = TestPhone.Main();
            KeepAPin();
            Tab("Usage");
            Tap("Log in");
            Assert.Contains("Enter your four digit PIN", Screen());

            // Declining to register again keeps the PIN.
            Tap("Re-register");
            Answer("No");
            Assert.IsType<PinPage>(Shown);
            Assert.True(LocalSettings.HasPIN);

            // Confirming "Forgot PIN" removes the stored PIN and returns to the account-number
            // step.
            Tap("Forgot PIN");
            Answer("Yes");
            Assert.Contains("Enter your account number", Screen());
            Assert.IsType<StartPage>(Shown);
            Assert.False(LocalSettings.HasPIN);
        }

        [Fact]
        public void LogOut_FromTheSlideOut_KeepsThePin()
        {
            using var main = TestPhone.Main();
            SetUpPin();
            var calls = TestServer.Log.Count;
            Tap("<icon f007>");
            Tap("Log out");
            Assert.Contains("Are you sure you want to log out?", Screen());
            Answer("Yes");

            // The logout finishes asynchronously, so the test waits for the session to end before
            // reading the screen.
            Assert.True(WaitUntil(() => SessionInfo.UserInfo.IsLoggedOut));
            var home = Screen();
            Assert.Contains("Login to access extra features", home);
            Assert.DoesNotContain("Account 302789", home);
            Assert.Contains(TestServer.Log.Skip(calls), l => l.Contains("POST /main/auth/logout"));
            Assert.True(LocalSettings.HasPIN);
        }

        [Fact]
        public void LoggedOutTabs_OfferRegisterWithoutAPinAndLogInWithOne()
        {
            using var main = TestPhone.Main();
            // With no stored PIN, each logged-out tab offers Register.
            foreach (var tab in new[] { "Usage", "Bills", "Pay" })
            {
                Tab(tab);
                Assert.Contains("[ Register ]", Screen());
            }
            Tap("Register");
            Assert.Contains("Enter your account number", Screen());
            // Returns to the root so the tabs can be used again for the PIN case.
            TestPhone.Await(_app.MainPage.Navigation.PopToRootAsync(false));

            KeepAPin();
            // Once a PIN is stored, the same tabs offer Log in instead.
            foreach (var tab in new[] { "Usage", "Bills", "Pay" })
            {
                Tab(tab);
                Assert.Contains("[ Log in ]", Screen());
            }
            Tap("Log in");
            Assert.Contains("Enter your four digit PIN", Screen());
        }

        [Fact]
        public void PinLogin_WithCredentialsTheServerRefuses_ReportsAMismatch()
        {
            using var main = TestPhone.Main();
            // The login task is left running, so that the error dialog can be dismissed first; it
            // is awaited afterwards and must end in an exception whose message is "Credentials
            // mismatch".
            var login = LoginAction.SetIdentityAndLoadEssentialData(Ava, "wrong", false);
            Assert.Contains("The email or password you entered is incorrect", Screen());
            _phone.Execute("Ok");
            var error = Assert.ThrowsAny<Exception>(() => TestPhone.Await(login));
            Assert.Equal("Credentials mismatch", error.Message);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }

        /// <summary>
        /// The page in front (a modal first), as last settled.
        /// </summary>
        Page Shown => _app.MainPage.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)_app.MainPage).CurrentPage;

        /// <summary>
        /// Runs the phone's event loop until the condition holds or 20 seconds pass, and returns
        /// false on timeout, which the callers assert.
        /// </summary>
        static bool WaitUntil(Func<bool> condition) => PhonePlatform.Loop.RunUntil(condition, TimeSpan.FromSeconds(20));

        /// <summary>
        /// Opens the registration's first step from the logged-out Usage tab and looks up the
        /// account number.
        /// </summary>
        void Register(string accountNumber)
        {
            // The logged-out Usage tab is used because it shows the Register button.
            Tab("Usage");
            Tap("Register");
            Enter("entry", accountNumber);
            Tap("Next");
        }

        /// <summary>
        /// Taps the digits of <paramref name="pin"/> on the PIN pad, then OK.
        /// </summary>
        void EnterPin(string pin)
        {
            // One settled snapshot serves all the digits; if a key is missing, the assertion fails
            // and shows the screen's text.
            var shot = _phone.Settle(TimeSpan.FromSeconds(10));
            foreach (var digit in pin)
            {
                // A key is found by its description, "button " followed by the digit character.
                var key = shot.Items.FirstOrDefault(i => i.Description == "button " + digit);
                Assert.True(key != null, "no PIN pad on the screen:\n" + shot.Text);
                key.Tap();
            }
            Tap("OK");
        }

        /// <summary>
        /// Signs in as Liam and sets up <see cref="Pin"/> on the PIN page, as the sign-in pages hand
        /// over to it.
        /// </summary>
        void SetUpPin()
        {
            // Signs in on the server first, then opens the PIN page with the user name and
            // password the way the sign-in pages pass them.
            TestPhone.Await(DataSyncService.GetInstance().Login(Liam, LiamPassword));
            TestPhone.Await(DependencyInjectionManager.Resolve<INavigationService>().PushAsync<PinPage>(
                new Dictionary<string, string> { { "Username", Liam }, { "Password", LiamPassword } }));
            // The first entry chooses the PIN and the second confirms it.
            EnterPin(Pin);
            EnterPin(Pin);
            Assert.True(WaitUntil(() => Shown is MainNavigationPage && !SessionInfo.UserInfo.IsLoggedOut));
        }

        /// <summary>
        /// A PIN kept from an earlier sign-in, where only its presence matters.
        /// </summary>
        static void KeepAPin() => LocalSettings.Credentials = "kept from an earlier sign-in";
    }
}
