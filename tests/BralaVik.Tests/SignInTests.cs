using System;
using BralaVik.Actions;
using BralaVik.Services;
using Xunit;

namespace BralaVik.Tests
{
    /// <summary>
    /// Registering, signing in, the PIN, logging out and the logged-out prompts.
    /// </summary>
    public class SignInTests : AppTests
    {
        [Fact]
        public void PinLogin_WithCredentialsTheServerRefuses_ReportsAMismatch()
        {
            using var main = TestPhone.Main();
            var login = LoginAction.SetIdentityAndLoadEssentialData(Ava, "wrong", false);
            Assert.Contains("The email or password you entered is incorrect", Screen());
            _phone.Execute("Ok");
            var error = Assert.ThrowsAny<Exception>(() => TestPhone.Await(login));
            Assert.Equal("Credentials mismatch", error.Message);
            Assert.True(SessionInfo.UserInfo.IsLoggedOut);
        }
    }
}
