/*
 * Starts the pay-now flow for an account and sends the user to the page that fits it. PayNow sends
 * logged-out users to account verification and otherwise checks the session's primary account.
 * CheckAndNavigate asks the billing client to verify the account and picks a page from its type.
 * It shows alerts for no connectivity, invalid accounts or an empty reply. The given page model
 * shows the busy state while the check runs.
 */
using BralaVik.PageModels;
using BralaVik.Pages;
using BralaVik.Services.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using BralaVik.Helpers;
using BralaVik.RestClient.Clients;
using Xamarin.Essentials;

namespace BralaVik.Services
{
    public class PaymentService 
    {
        private readonly BasePageModel _basePageModel;
        private readonly INavigationService _navigationService;
        private readonly IPopUpService _popUpService;

        
        public PaymentService(INavigationService navigationService, IPopUpService popUpService, BasePageModel basePageModel)
        {
            _basePageModel = basePageModel;
            _popUpService = popUpService;
            _navigationService = navigationService;
        }


        public async Task PayNow()
        {
            if (SessionInfo.UserInfo.IsLoggedOut)
            {
                await _navigationService.PushAsync<AccountVerifyPage>(null);
                return;
            }

            await CheckAndNavigate(SessionInfo.PrimaryAccountNumber);

        }

        public async Task CheckAndNavigate(string accountNumber)
        {
            // An empty account number ends the flow without any message.
            if (string.IsNullOrEmpty(accountNumber))
            {
                return;
            }

            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await _popUpService.Alert("No internet connectivity\n\nPlease try again", "Ok");
                return;
            }

            // IsBusy is cleared right after the reply, so alerts and navigation happen outside the
            // busy state. The finally block clears it again if the call throws.
            _basePageModel.IsBusy = true;
            try
            {
                var verifyResponse = await NordeVelBillingClient.VerifyAccountToPayAsync(accountNumber);
                
                _basePageModel.IsBusy = false;

                if (verifyResponse!=null)
                {
                    // ErrorCode 0 is the only value treated as a valid account; any other code
                    // gets the invalid-account alert.
                    if (verifyResponse.ErrorCode== 0)
                    {
                        switch (verifyResponse.AccountType.ToLower())
                        {
                            case "postpaid":
                                if (verifyResponse.IsMyAccount)
                                {
                                    await _navigationService.PushAsync<PayPowerPage>(accountNumber);
                                    return;
                                }
                                // A postpaid account that is not the user's own leaves the switch
                                // and goes on to the web payment below; every other case returns.
                                break;
                            case "prepaid":
                                await _navigationService.PushAsync<BuyPowerPage>(accountNumber);
                                return;
                            default:
                                await _popUpService.Alert("Please choose a valid account", "Ok");
                                return;
                        }
                        // The reference, or a fallback text when none came back, is stored on the
                        // session's primary account. The session is then marked anonymous before
                        // the internal website page opens with "PayNow".
                        string paymentReference = verifyResponse.PaymentReference ?? "missing reference number";
                        SessionInfo.PrimaryAccount.PaymentNumber = paymentReference;
                        SessionInfo.IsAnonymous = true;
                        await _navigationService.PushAsync<InternalWebsitePage>("PayNow");
                    }
                    else
                    {
                        await _popUpService.Alert("Please choose a valid account", "Ok");
                    }
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Error, "No data for verify account received from backend");
                    await _popUpService.Alert("Sorry, we couldn't find any data for this account.\n\nPlease try again later", "Ok");
                }
            }
            catch(Exception e) 
            {
                throw (e);
            }
            finally
            {
                _basePageModel.IsBusy = false;
            }
        }
    }
}
