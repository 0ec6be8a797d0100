/*
 * Backs the page shown after a buy-power payment and reads its receipt details from the shared
 * BuyPowerModel.Instance filled by earlier steps. ViewReceipt returns the navigation stack to its
 * root and then opens the receipt PDF with email settings. Finished resets the shared model and
 * goes home. Both commands are created once in the constructor.
 */
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.RestClient.Clients;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class BuyPowerSuccessPageModel : BasePageModel
    {
        readonly RpcHttpClient httpClient;

        private BuyPowerModel _buyPowerModel;

        public BuyPowerModel BuyPowerModel
        {
            get => _buyPowerModel;
            set
            {
                if (Equals(_buyPowerModel, value)) { return; }
                _buyPowerModel = value;
                OnPropertyChanged(nameof(BuyPowerModel));
            }
        }

        public BuyPowerSuccessPageModel() : base(NavPageNames.BuyPowerSuccess)
        {
            Title = "Buy power";
            httpClient = new RpcHttpClient();
            BuyPowerModel = BuyPowerModel.Instance;
            ViewReceiptCommand = new Command(async () => await ViewReceipt());
            FinishedCommand = new Command(async () => await Finished());
        }

        private ICommand _viewReceiptCommand;
        public ICommand ViewReceiptCommand
        {
            get => _viewReceiptCommand;
            set
            {
                if (Equals(_viewReceiptCommand, value)) { return; }
                _viewReceiptCommand = value;
                OnPropertyChanged(nameof(ViewReceiptCommand));
            }
        }
        public override async void Init(object parameter)
        {
        }

        private async Task ViewReceipt()
        {
            // The stack is popped before the PDF opens, so leaving the receipt lands on the root
            // page rather than on this one.
            await NavigationService.PopToRootAsync();

            // Keys handed to PdfHelper.OpenPdf are a title, an email subject and body from
            // help-message lookups, and the receipt filename from the model; the PDF itself comes
            // from ReceiptURL.
            var dict = new Dictionary<string, object>();
            dict.Add("Title", "Receipt");
            dict.Add("Email_Subject", ConfigInfo.LookupHelpMessage("Payments_Receipt_Email_Subject"));
            dict.Add("Email_Body", ConfigInfo.LookupHelpMessage("Payments_Receipt_Email_Body"));
            dict.Add("Email_Filename", BuyPowerModel.ReceiptFilename);
            await DependencyInjectionManager.Resolve<PdfHelper>().OpenPdf(BuyPowerModel.ReceiptURL, dict);
        }

        private ICommand _finishedCommand;
        public ICommand FinishedCommand
        {
            get => _finishedCommand;
            set
            {
                if (Equals(_finishedCommand, value)) { return; }
                _finishedCommand = value;
                OnPropertyChanged(nameof(FinishedCommand));
            }
        }

        private async Task Finished()
        {
            // Clearing the shared model ends this purchase, so the next buy-power flow starts
            // empty. When the user is logged out, the primary account's number is also blanked so
            // the entered account is not kept on the session.
            BuyPowerModel.Clear();
            if (SessionInfo.UserInfo.IsLoggedOut)
            {
                SessionInfo.PrimaryAccount.AccountNumber = null;
            }
            await NavigationService.GoToAsync(NavPageNames.Home);
        }
    }
}
