/*
 * Builds the data behind the bills screen for the session's primary account. Statements from the
 * last 24 months are read from the statement repository, sorted newest first and turned into list
 * rows. Those rows then become chart points for the six most recent bills and, when a feature flag
 * is on, for the matching bills a year earlier. LoadData runs this chain, and it runs again
 * whenever a billing-balance or statement sync service reports new data. Statement PDFs open
 * through PdfHelper, and a static flag stops ChangeSelectedBill from starting a second open while
 * one is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class BillsPageModel : BasePageModel
    {
        /// <summary>
        /// Public and static, so one value is shared by every instance. It is the strict bound for
        /// a previous-year match and also the cutoff that ends the search early.
        /// </summary>
        public static int                                 PreviousYearMatchToleranceDays = 10;
        private       ICommand _NavigateToTransactionCommand;
        private       ObservableCollection<TransactionListData> _StatementData;
        private       ObservableCollection<PowerUsageChart> last6Bills = new ObservableCollection<PowerUsageChart>();
        private       ObservableCollection<PowerUsageChart> previousYear6Bills = new ObservableCollection<PowerUsageChart>();
        private       bool hasStatements           = true;
        private       long selectedStatementId     = 0;
        private       double _BillsUnitsInterval;
        private       double? _MaximumBillUsage;
        private       string _PrimaryAccountName;
        private       string _PrimaryAccountNumber;
        /// <summary>
        /// Static, so a PDF open started from any instance blocks ChangeSelectedBill on all of them
        /// until it finishes.
        /// </summary>
        private       static bool PDFInProgress = false;


        public BillsPageModel() : base(NavPageNames.Bills)
        {
            Title = "Bills";
            NavigateToTransactionCommand = new Command<TransactionListData>(async (obj) => await NavigateToTransaction(obj));
        }

        public ICommand NavigateToTransactionCommand
        {
            get { return _NavigateToTransactionCommand; }
            protected set
            {
                if (Equals(_NavigateToTransactionCommand, value))
                {
                    return;
                }

                _NavigateToTransactionCommand = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<TransactionListData> StatementData
        {
            get { return _StatementData; }
            set
            {
                if (Equals(StatementData, value))
                {
                    return;
                }

                _StatementData = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<PowerUsageChart> Last6Bills
        {
            get { return last6Bills; }
            set
            {
                if (Equals(Last6Bills, value))
                {
                    return;
                }

                last6Bills = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<PowerUsageChart> PreviousYear6Bills
        {
            get { return previousYear6Bills; }
            set
            {
                if (Equals(PreviousYear6Bills, value))
                {
                    return;
                }

                previousYear6Bills = value;
                OnPropertyChanged();
            }
        }

        public long SelectedStatementId
        {
            get
            {
                return selectedStatementId;
            }
            set
            {
                if (selectedStatementId == value)
                {
                   return;
                }
                selectedStatementId = value;
                OnPropertyChanged();
            }
        }

        public double BillsUnitsInterval
        {
            get { return _BillsUnitsInterval; }
            set
            {
                if(_BillsUnitsInterval == value)
                {
                    return;
                }

                _BillsUnitsInterval = value;
                OnPropertyChanged();
            }
        }

        public double? MaximumBillUsage
        {
            get { return _MaximumBillUsage; }
            set
            {
               if (MaximumBillUsage == value)
               {
                   return;
               }

                _MaximumBillUsage = value;
                OnPropertyChanged();
            }
        }

        public string PrimaryAccountName
        {
            get { return _PrimaryAccountName; }
            set
            {
                if(string.Equals(_PrimaryAccountName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PrimaryAccountName = value;
                OnPropertyChanged();
            }
        }

        public string PrimaryAccountNumber
        {
            get { return _PrimaryAccountNumber; }
            set
            {
                if (string.Equals(_PrimaryAccountNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _PrimaryAccountNumber = value;
                OnPropertyChanged();
            }
        }

        public bool HasStatements
        {
            get { return hasStatements; }
            set
            {
                if(hasStatements == value)
                {
                    return;
                }
                hasStatements = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the session on every access and compares against "Postal" with ordinal equality;
        /// no change notification is raised for it here.
        /// </summary>
        public bool IsOnPaperBilling
        {
            get
            {
                return SessionInfo.PrimaryAccount.CurrentBillingChannelType == "Postal";
            }
        }

        /// <summary>
        /// Only these two sync services trigger a reload; messages from any other sender are
        /// ignored.
        /// </summary>
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if(sender is BillingBalanceDataSyncService || sender is StatementDataSyncService)
            {
                LoadData();
            }
        }

        /// <summary>
        /// The statement id is used both as the file name suffix and as the id handed to OpenPdf;
        /// the first argument is passed as null.
        /// </summary>
        public async Task NavigateToTransaction(TransactionListData transactionList)
        {
            await DependencyInjectionManager.Resolve<PdfHelper>().OpenPdf(null, new Dictionary<string, object>()
            {
                { "Title", "Bill"},
                { "Email_Subject", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Subject") },
                { "Email_Body", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Body") },
                { "Email_Filename", $"Contoso_Energy_Statement_{transactionList.StatementID}.pdf" }
            }, transactionList.StatementID);
        }

        #region PageModel Overrides

        /// <summary>
        /// Order matters: MapData replaces StatementData, and both HasStatements and
        /// SetLast6BillsFromAccount read that new collection. All work is synchronous, so a
        /// completed task is returned.
        /// </summary>
        public override Task LoadData()
        {
            MapData(SessionInfo.PrimaryAccount);
            HasStatements = StatementData.Count > 0;
            SetLast6BillsFromAccount();
            PrimaryAccountName   = SessionInfo.PrimaryAccountName;
            PrimaryAccountNumber = SessionInfo.PrimaryAccountNumber;
            return Task.CompletedTask;
        }

        private void MapData(AccountInfo accountInfo)
        {
            var statementRepository = DataRepositoryService.StatementRepository;
            // The cutoff passed to the repository is 24 months before the current local time.
            List<Data.Models.Statement> statements = statementRepository.GetList(accountInfo.AccountNumber, DateTime.Now.AddMonths(-24)).ToList();
            var sortedStatements = from s in statements orderby s.StatementDate descending select s;
            // A fresh collection is built on every load, so the reference changes and the setter
            // always raises a change notification.
            StatementData = new ObservableCollection<TransactionListData>();
            foreach (var statement in sortedStatements)
            {
                StatementData.Add(new TransactionListData
                {
                    StatementDate = statement.StatementDate,
                    StatementID = statement.StatementId,
                    StatementBalance = statement.CloseBalance
                });
            }
        }
        #endregion

        #region Fencing

        /// <summary>
        /// The index points into Last6Bills. Padding slots have no TransactionData, so tapping one
        /// opens nothing. The account lookup only acts as a gate: if no account in the user's list
        /// has the displayed number, nothing opens.
        /// </summary>
        public async Task ChangeSelectedBill(int selectedBillIndex)
        {
            if (PDFInProgress)
            {
                return;
            }
            // The finally block clears the flag even if OpenPdf throws, so a failed open does not
            // block later taps.
            PDFInProgress = true;
            try
            {
                AccountInfo account = SessionInfo.UserInfo.AccountInfos.FirstOrDefault(a => a.AccountNumber == PrimaryAccountNumber);
                if (account != null && Last6Bills[selectedBillIndex].TransactionData != null)
                {
                    SelectedStatementId = Last6Bills[selectedBillIndex].TransactionData.StatementID;

                    var pDFHelper = DependencyInjectionManager.Resolve<PdfHelper>();
                    Logging.GetInstance().Log(Logging.Level.Info, string.Format("Statement ID {0} to be opened", SelectedStatementId));
                    await pDFHelper.OpenPdf(null, new Dictionary<string, object>()
                    {
                        { "Title", "Bill"},
                        { "Email_Subject", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Subject") },
                        { "Email_Body", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Body") },
                        { "Email_Filename", $"Contoso_Energy_Statement_{SelectedStatementId}.pdf" }
                    }, SelectedStatementId);
                }
            }
            finally
            {
                PDFInProgress = false;
            }
        }

        private void SetLast6BillsFromAccount()
        {
            // The lambda captures this counter, so ids run 0, 1, 2… in newest-first order.
            // Previous-year placeholders keep counting from it, so their ids do not clash with
            // these.
            var i = 0; 
            var billUsages = 
                StatementData.Select(td => 
                    {
                        var usage = new PowerUsageChart
                        {
                            Id = i++,
                            UsageDate = td.StatementDate,
                            YAxisValue = td.StatementBalance,
                            XAxisValue = td.StatementDate.ToString("MM/yyyy"),
                            TransactionData = td
                        };
                        return usage;
                    }).ToList();

            // The minimum starts at 0, so it stays at or below zero and the range is measured from
            // zero when every balance is positive. For example, balances 120, 80 and 200 give max
            // 200 and min 0.
            var maxBillUsage = 0.0;
            var minBillUsage = 0.0;
            // StatementData is newest first, so Take(6) gets the six latest bills; they are then
            // reordered oldest first for the chart.
            var last6BillsFromAccount = new ObservableCollection<PowerUsageChart>(billUsages.Take(6).OrderBy(b => b.UsageDate));

            foreach (var usage in last6BillsFromAccount)
            {
                if (maxBillUsage < usage.YAxisValue)
                {
                    maxBillUsage = usage.YAxisValue;
                }

                if (minBillUsage > usage.YAxisValue)
                {
                    minBillUsage = usage.YAxisValue;
                }
            }           


            // Adds 20% headroom above the highest balance: a max of 200 gives an axis maximum of
            // 240, and GetInterval(240) returns 50.
            MaximumBillUsage = maxBillUsage * 1.2;
            BillsUnitsInterval = GetInterval((maxBillUsage - minBillUsage) * 1.2);

            // Pads to six points with blank labels, no date and no TransactionData, so the chart
            // always shows six slots.
            for (var count = last6BillsFromAccount.Count; count < 6; count++)
            {
                last6BillsFromAccount.Add(new PowerUsageChart() {XAxisValue = string.Empty, YAxisValue = 0});
            }

            // Copies into a new collection so the setter sees a different reference and notifies
            // the view.
            Last6Bills = new ObservableCollection<PowerUsageChart>(last6BillsFromAccount);

            var previousYearValues = new ObservableCollection<PowerUsageChart>();
            // When the feature is off, an empty collection is still assigned so any earlier
            // previous-year series is cleared.
            if (FeatureActivationMap.IsFeatureActive("ShowPreviousYearBills"))
            {
                foreach (var recent in last6BillsFromAccount)
                {
                    // Skips padding points, so the previous-year series can hold fewer than six
                    // points.
                    if (!recent.UsageDate.HasValue)
                    {
                        continue;
                    }

                    // Searches all fetched bills, not just the six shown, so a bill from about
                    // twelve months back can be found.
                    PowerUsageChart c = findMatchingLastYearUsage(billUsages, recent);
                    if (c == null)
                    {
                        // No match gives a zero-value point dated exactly twelve months before the
                        // recent bill.
                        c = new PowerUsageChart {Id = i++, YAxisValue = 0, UsageDate = recent.UsageDate.Value.AddMonths(-12)};
                    }
                    // Reuses the recent bill's label so both series share the same x categories.
                    // On a match, this overwrites the label on the point taken from billUsages.
                    c.XAxisValue = recent.XAxisValue;
                    previousYearValues.Add(c);
                }
            }
            PreviousYear6Bills = previousYearValues;
        }

        /// <summary>
        /// Walks the bills newest first and returns the first one whose date is within the
        /// tolerance of the date twelve months before the recent bill. With a tolerance of 10, a
        /// bill 5 days off matches and one exactly 10 days off does not.
        /// </summary>
        private PowerUsageChart findMatchingLastYearUsage(IEnumerable<PowerUsageChart> usages, PowerUsageChart aRecent)
        {
            // We assume that the bills are sorted in reverse chronological order
            var dateInPreviousYear = aRecent.UsageDate.Value.AddMonths(-12);

            foreach (var usage in usages)
            {
                if (!usage.UsageDate.HasValue)
                    continue;

                // Because the list is newest first, once a bill is older than the target minus the
                // tolerance, every later bill is older too, so the search stops.
                if (usage.UsageDate.Value < dateInPreviousYear.AddDays(-PreviousYearMatchToleranceDays))
                    break;

                // TimeSpan.Days drops the partial day, so a gap of 9 days and 23 hours counts as 9
                // and matches.
                if (Math.Abs((usage.UsageDate.Value - dateInPreviousYear).Days) < PreviousYearMatchToleranceDays)
                    return usage;
            }
            return null;
        }

        /// <summary>
        /// Chooses an axis step from a 1-2-5 ladder so the range splits into about three to seven
        /// and a half steps; 240 falls in the over-150 band and gets 50. The absolute value handles
        /// a negative range, and anything up to 1.5, including zero, gets 0.2.
        /// </summary>
        private double GetInterval(double maxValue)
        {
            maxValue = Math.Abs(maxValue);
            return
                maxValue > 60000 ? 20000 :
                maxValue > 30000 ? 10000 :
                maxValue > 15000 ? 5000 :
                maxValue > 6000 ? 2000 :
                maxValue > 3000 ? 1000 :
                maxValue > 1500 ? 500 :
                maxValue > 600 ? 200 :
                maxValue > 300 ? 100 :
                maxValue > 150 ? 50 :
                maxValue > 60 ? 20 :
                maxValue > 30 ? 10 :
                maxValue > 15 ? 5 :
                maxValue > 6 ? 2 :
                maxValue > 3 ? 1 :
                maxValue > 1.5 ? 0.5 : 0.2;
        }
        #endregion
    }
}
