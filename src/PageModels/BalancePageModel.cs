/*
 * Page model for a balance screen that copies the primary account's figures from SessionInfo into
 * bindable properties and lists that account's transactions. The constructor sets the title,
 * creates a payment service from this model's navigation and popup services, and wires a command
 * that opens the user feedback form. When a statement, billing balance, accounts or transaction
 * sync service reports new data, LoadData is queued on the main thread. LoadData re-reads the
 * session values and the transaction repository. Each property setter returns early when the value
 * is unchanged, so bindings are only notified of real changes.
 */
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class BalancePageModel : BasePageModel
    {
        #region Fields

        private string _primaryAccountName;
        private string _primaryAccountNumber;
        private string _primaryLocation;
        private double _primaryLastBill;
        private double _primaryTotalOwing;
        private int _upcomingPaymentsRowHeight;
        private double _overdue;
        private bool _payButtonVisible;
        private bool _overdueVisible;
        private bool _inCreditVisible;
        private string _primaryLastBillDate;

        private ICommand _FeedbackNeedMoreTimeCommand;
        private ObservableCollection<Transaction> _TransactionData;
        private Services.PaymentService _paymentService;

        #endregion Fields

        #region Properties

        public string PrimaryAccountName { get { return this._primaryAccountName; } set { if (string.Equals(_primaryAccountName, value, StringComparison.Ordinal)) return; this._primaryAccountName = value; this.OnPropertyChanged(nameof(PrimaryAccountName)); } }

        public string PrimaryAccountNumber { get { return this._primaryAccountNumber; } set { if (string.Equals(_primaryAccountNumber, value, StringComparison.Ordinal)) return; this._primaryAccountNumber = value; this.OnPropertyChanged(nameof(PrimaryAccountNumber)); } }

        public string PrimaryLocation { get { return this._primaryLocation; } set { if (string.Equals(_primaryLocation, value, StringComparison.Ordinal)) return; this._primaryLocation = value; this.OnPropertyChanged(nameof(PrimaryLocation)); } }

        public double PrimaryLastBill { get { return this._primaryLastBill; } set { if (this._primaryLastBill == value) return; this._primaryLastBill = value; this.OnPropertyChanged(nameof(PrimaryLastBill)); } }

        public double PrimaryTotalOwing { get { return this._primaryTotalOwing; } set { if (this._primaryTotalOwing == value) return; this._primaryTotalOwing = value; this.OnPropertyChanged(nameof(PrimaryTotalOwing)); } }

        public int UpcomingPaymentsRowHeight { get { return this._upcomingPaymentsRowHeight; } set { if (this._upcomingPaymentsRowHeight == value) return; this._upcomingPaymentsRowHeight = value; this.OnPropertyChanged(nameof(UpcomingPaymentsRowHeight)); } }

        public double Overdue { get { return this._overdue; } set { if (this._overdue == value) return; this._overdue = value; this.OnPropertyChanged(nameof(Overdue)); } }

        public bool PayButtonVisible { get { return this._payButtonVisible; } set { if (this._payButtonVisible == value) return; this._payButtonVisible = value; this.OnPropertyChanged(nameof(PayButtonVisible)); } }
        /// <summary>
        /// NothingOverdueVisible has no backing field of its own, so this setter must raise its
        /// notification too, or bindings to it would never refresh.
        /// </summary>
        public bool OverdueVisible { get { return this._overdueVisible; } set { if (this._overdueVisible == value) return; this._overdueVisible = value; OnPropertyChanged(nameof(NothingOverdueVisible)); this.OnPropertyChanged(nameof(OverdueVisible)); } }
        public bool InCreditVisible { get { return this._inCreditVisible; } set { if (this._inCreditVisible == value) return; this._inCreditVisible = value; this.OnPropertyChanged(nameof(InCreditVisible)); } }

        /// <summary>
        /// Bindings learn of changes to this value only through the OverdueVisible setter above.
        /// </summary>
        public bool NothingOverdueVisible => !OverdueVisible;

        public string PrimaryLastBillDate { get { return this._primaryLastBillDate; } set { if (string.Equals(_primaryLastBillDate, value, StringComparison.Ordinal)) return; this._primaryLastBillDate = value; this.OnPropertyChanged(nameof(PrimaryLastBillDate)); } }

        public ICommand FeedbackNeedMoreTimeCommand { get { return this._FeedbackNeedMoreTimeCommand; } protected set { if (Object.Equals(_FeedbackNeedMoreTimeCommand, value)) return; this._FeedbackNeedMoreTimeCommand = value; this.OnPropertyChanged(nameof(FeedbackNeedMoreTimeCommand)); } }

        /// <summary>
        /// The comparison goes through the getter. LoadData always passes a newly built collection,
        /// so each load raises both notifications. HasTransactions is computed, so it has to be
        /// announced here by name.
        /// </summary>
        public ObservableCollection<Transaction> TransactionData { get { return this._TransactionData; } set { if (Object.Equals(TransactionData, value)) return; this._TransactionData = value; this.OnPropertyChanged(nameof(HasTransactions)); this.OnPropertyChanged(nameof(TransactionData)); } }
        /// <summary>
        /// False when the collection is null or empty. Adding or removing items in place raises no
        /// notification for this property; only replacing the whole collection through the setter
        /// does.
        /// </summary>
        public bool HasTransactions => TransactionData != null && TransactionData.Count > 0;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The base receives the Balance page name from the host API navigation names.
        /// </summary>
        public BalancePageModel() : base(RestClient.HostApiData.NavPageNames.Balance)
        {
            this.Title = "Balance";
            // This relies on NavigationService and PopUpService already being available from the
            // base constructor. The page model itself is passed in as the third argument.
            _paymentService = new Services.PaymentService(this.NavigationService, this.PopUpService, this);
            this.InitializeCommands();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Must run from the constructor so the command exists before the page binds to it.
        /// </summary>
        private void InitializeCommands()
        {
            // Submit feedback
            this.FeedbackNeedMoreTimeCommand = new Command(async () =>
            {
                //Send Details for Feedback
                await this.NavigationService.GoToAsync(RestClient.HostApiData.NavPageNames.UserFeedbackForm, new UserFeedbackPageModel.NavigationTypeInputParameter
                {
                    Topic = "RequestAssistance",
                    SubTopic = "Payments"
                });
            });
        }

        #endregion Methods

        #region EventHandlers

        protected override void GotNewData(Services.ServerDataSyncService sender, Services.ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Notifications from any other sync service are ignored. The reload is posted to the
            // main thread because it sets properties that bindings observe.
            if (sender is Services.StatementDataSyncService ||
                sender is Services.BillingBalanceDataSyncService ||
                sender is Services.AccountsDataSyncService ||
                sender is Services.TransactionDataSyncService)
                Device.BeginInvokeOnMainThread(async () => await this.LoadData());
        }

        #endregion EventHandlers

        #region APICalls

        public override async Task LoadData()
        {
            // The page shows as busy only while the session has no primary account number. Each
            // later load clears the flag once a number is present.
            this.IsBusy = string.IsNullOrEmpty(SessionInfo.PrimaryAccountNumber);
            this.PrimaryAccountName = SessionInfo.PrimaryAccountName;
            this.PrimaryAccountNumber = SessionInfo.PrimaryAccountNumber;
            this.PrimaryLocation = SessionInfo.PrimaryAccountLocation;
            this.PrimaryTotalOwing = SessionInfo.PrimaryAccountTotalOwing;
            this.Overdue = SessionInfo.PrimaryAccount.Overdue;
            this.PrimaryLastBill = SessionInfo.PrimaryAccountLastBill;
            this.PrimaryLastBillDate = DateUtil.ToString(SessionInfo.PrimaryAccountLastBillDate, "Unknown");
            // Both visibility flags are derived from PrimaryTotalOwing, which was assigned just
            // above, so they follow the value from this same load.
            this.InCreditVisible = this.PrimaryTotalOwing.IsNegative();
            this.PayButtonVisible = this.PrimaryTotalOwing.IsPositive();
            // Assigning this also refreshes NothingOverdueVisible through the setter.
            this.OverdueVisible = SessionInfo.PrimaryAccount.ShowOverdue;
            // Transactions are looked up by the same primary account number that is shown on the
            // page. They are wrapped in a new collection, so TransactionData is replaced rather
            // than edited in place.
            var transactions = Services.DataRepositoryService.TransactionRepository.GetList(SessionInfo.PrimaryAccountNumber);
            this.TransactionData = new ObservableCollection<Transaction>(transactions);
         
        }

        #endregion APICalls
    }
}
