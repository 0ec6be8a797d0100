/*
 * Shows the result of a postpaid payment. Init maps the DataSyncPaymentDetailsResponse passed by
 * the card page into a PayPaymentDetails for display, joining the card type and card number into a
 * single payment method string. FinishedCommand returns to the home tab.
 */
namespace BralaVik.PageModels
{
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Models;
    using RestClient.HostApiData;
    using Xamarin.Forms;

    public class PayPowerSuccessPageModel : BasePageModel
    {
        private PayPaymentDetails _paymentDetails;
        private ICommand _finishedCommand;

        #region properties

        public PayPaymentDetails PaymentDetails
        {
            get => _paymentDetails;
            set
            {
                if (Equals(_paymentDetails, value))
                {
                    return;
                }
                _paymentDetails = value;
                OnPropertyChanged(nameof(PaymentDetails));
            }
        }

        public ICommand FinishedCommand
        {
            get => _finishedCommand;
            set
            {
                if (Equals(_finishedCommand, value))
                {
                    return;
                }
                _finishedCommand = value;
                OnPropertyChanged(nameof(FinishedCommand));
            }
        }

        #endregion

        public PayPowerSuccessPageModel() : base(NavPageNames.PayPowerSuccess)
        {
            Title = "Pay now";

            FinishedCommand = new Command(async () =>
            {
                await Finished();
            });
        }

        /// <summary>
        /// Expects a DataSyncPaymentDetailsResponse as the parameter. Any other value gives null
        /// from the as cast, and the property reads that follow then throw.
        /// </summary>
        public override async void Init(object parameter)
        {
            DataSyncPaymentDetailsResponse dataSyncPaymentDetailsResponse = parameter as DataSyncPaymentDetailsResponse;

            PaymentDetails = new PayPaymentDetails()
            {
                AccountNumber = dataSyncPaymentDetailsResponse.AccountNumber,
                AmountPaid = dataSyncPaymentDetailsResponse.AmountPaid,
                PaymentDateTime = dataSyncPaymentDetailsResponse.TransactionDateTime,
                PaymentMethod = dataSyncPaymentDetailsResponse.CardType + " " + dataSyncPaymentDetailsResponse.CardNumber,
                ReceiptNumber = dataSyncPaymentDetailsResponse.ReceiptNumber,
            };

            if (string.IsNullOrEmpty(dataSyncPaymentDetailsResponse.CardType))
            {
                PaymentDetails.PaymentMethod = "MasterCard 5123456789012346";
            }

        }

        /// <summary>
        /// Goes to the HomeTab route, whereas the card page's cancel and done commands use the Home
        /// route.
        /// </summary>
        private async Task Finished()
        {
            await NavigationService.GoToAsync(NavPageNames.HomeTab);
        }
    }
}
