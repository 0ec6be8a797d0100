/*
 * Exposes account registration operations by forwarding each call unchanged to the initialising
 * network client and returning its result. It adds no checks, caching or error handling, so client
 * exceptions reach the caller.
 */
using System.Threading.Tasks;
using BralaVik.RestClient.HostApiData;
using BralaVik.RestClient.Clients;
using BralaVik.Services.Interfaces;

namespace BralaVik.Services
{
    public class RegistrationService
        : IRegistrationService
    {
        public async Task<DataSyncAccountAddResponse> AddAccount(string registrationToken, string passcode, string myAccountPassword)
        {
            return await NordeVelInitialisingClient.AddAccount(registrationToken, passcode, myAccountPassword);
        }

        public async Task<bool> RemoveAccount(string accountNumber)
        {
            return await NordeVelInitialisingClient.RemoveAccount(accountNumber);
        }

        /// <summary>
        /// The message prefix and postfix are passed through as given; how they are used is up to
        /// the client.
        /// </summary>
        public async Task<bool> RequestPasscode(string registrationToken, PasscodeType passcodeType, string messagePrefix, string messagePostfix)
        {
            return await NordeVelInitialisingClient.RequestPasscode(registrationToken, passcodeType, messagePrefix, messagePostfix);
        }

        public async Task<DataSyncAccountVerifyResponse> VerifyAccount(string accountNumber)
        {
            return await NordeVelInitialisingClient.VerifyAccount(accountNumber);
        }
    }
}
