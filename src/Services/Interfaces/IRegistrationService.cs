/*
 * Declares the account-registration operations: checking an account number, requesting a passcode
 * for a registration token by email or SMS, adding an account with that passcode and password, and
 * removing an account.
 */
using System.Threading.Tasks;
using BralaVik.RestClient.HostApiData;

namespace BralaVik.Services.Interfaces
{
    /// <summary>
    /// Adds accounts to and removes them from the user's registration.
    /// </summary>
    public interface IRegistrationService
    {
        Task<DataSyncAccountVerifyResponse> VerifyAccount(string accountNumber);
        Task<bool> RequestPasscode(string registrationToken, PasscodeType passcodeType, string messagePrefix, string messagePostfix);
        Task<DataSyncAccountAddResponse> AddAccount(string registrationToken, string passcode, string myAccountPassword);
        Task<bool> RemoveAccount(string accountNumber);
    }
}
