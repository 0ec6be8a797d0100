/*
 * View model for the payments-and-plans screen of the primary account. LoadData runs on the main
 * thread and rebuilds two lists. The first holds direct-debit payments from the payment
 * arrangement repository. The second holds upcoming payments, chosen in this order: future payment
 * arrangements, else one payment-extension entry, else one standard-payment entry when the amount
 * owing is positive. Each list has a matching Has flag for the view. GotNewData reloads only when
 * the payment arrangement sync service reports new data, and the two commands navigate to a preset
 * feedback form or an internal web page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Data.Models;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;
using Syncfusion.DataSource.Extensions;
using BralaVik.Helpers;

namespace BralaVik.PageModels
{
    public class PaymentsPageModel : BasePageModel
    {
        double primaryLastBill = 0;

        /// <summary>
        /// Copied from SessionInfo on every LoadData and not changed anywhere else in this class.
        /// </summary>
        public double PrimaryLastBill
        {
            get => primaryLastBill;
            set
            {
                if (primaryLastBill == value)
                    return;
                primaryLastBill = value;
                OnPropertyChanged(nameof(PrimaryLastBill));
            }
        }

        bool hasUpcomingPaymentPlans = false;

        public bool HasUpcomingPaymentPlans
        {
            get => hasUpcomingPaymentPlans;
            set
            {
                if (hasUpcomingPaymentPlans == value)
                    return;
                hasUpcomingPaymentPlans = value;
                OnPropertyChanged(nameof(HasUpcomingPaymentPlans));
            }
        }

        bool hasUpcomingDirectDebitPayments = false;

        public bool HasUpcomingDirectDebitPayments
        {
            get => hasUpcomingDirectDebitPayments;
            set
            {
                if (hasUpcomingDirectDebitPayments == value)
                    return;
                hasUpcomingDirectDebitPayments = value;
                OnPropertyChanged(nameof(HasUpcomingDirectDebitPayments));
            }
        }

        /// <summary>
        /// Starts as an empty collection so bindings see a non-null list before LoadData.
        /// UpcomingDirectDebitPayments, by contrast, stays null until LoadData assigns it.
        /// </summary>
        ObservableCollection<UpcomingPayment> upcomingPayments = new ObservableCollection<UpcomingPayment>();

        public ObservableCollection<UpcomingPayment> UpcomingPayments
        {
            get => upcomingPayments;
            set
            {
                // ObservableCollection does not override Equals, so this compares references. Each
                // new collection built in LoadData therefore raises notification, even when its
                // items match the old ones.
                if (Equals(UpcomingPayments, value))
                    return;
                upcomingPayments = value;
                OnPropertyChanged(nameof(UpcomingPayments));
            }
        }

        ObservableCollection<UpcomingPayment> upcomingDirectDebitPayments;

        public ObservableCollection<UpcomingPayment> UpcomingDirectDebitPayments
        {
            get => upcomingDirectDebitPayments;
            set
            {
                if (Equals(UpcomingDirectDebitPayments, value))
                    return;
                upcomingDirectDebitPayments = value;
                OnPropertyChanged(nameof(UpcomingDirectDebitPayments));
            }
        }

        /// <summary>
        /// Computed and never announced, so the view reads it only when the binding is first
        /// evaluated or otherwise re-read.
        /// </summary>
        public bool PayButtonVisible => SessionInfo.PrimaryAccount.HasPaymentExtension || SessionInfo.PrimaryAccount.HasPaymentArrangement;


        ICommand feedbackPaymentInfoCommand;

        public ICommand FeedbackPaymentInfoCommand
        {
            get => feedbackPaymentInfoCommand;
            set
            {
                if (Equals(feedbackPaymentInfoCommand, value))
                    return;
                feedbackPaymentInfoCommand = value;
                OnPropertyChanged(nameof(FeedbackPaymentInfoCommand));
            }
        }

        ICommand goToHPWebsiteCommand;

        public ICommand GoToHPWebsiteCommand
        {
            get => goToHPWebsiteCommand;
            set
            {
                if (Equals(goToHPWebsiteCommand, value))
                    return;
                goToHPWebsiteCommand = value;
                OnPropertyChanged(nameof(GoToHPWebsiteCommand));
            }
        }

        /// <summary>
        /// Number of days added to the last bill date to give the standard payment date, for
        /// example a bill on the 3rd gives a due date of the 19th.
        /// </summary>
        int LatePaymentArrangementGracePeriod => 16;

        public PaymentsPageModel() : base(NavPageNames.Payments)
        {
            Title = "Payments & plans";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            FeedbackPaymentInfoCommand = new Command(async () =>
            {
                // The parameter object preselects the topic and sub-topic on the feedback form.
                await NavigationService.GoToAsync(NavPageNames.UserFeedbackForm, new UserFeedbackPageModel.NavigationTypeInputParameter
                {
                    Topic = "RequestAssistance",
                    SubTopic = "Payments"
                });
            });

            GoToHPWebsiteCommand = new Command(async() =>
            {
                // The string is passed as the navigation parameter to InternalWebsitePage.
                await NavigationService.PushAsync<InternalWebsitePage>("DirectDebitPayments");
            });
        }

        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Any other sync service is ignored. LoadData is not awaited, so this method returns
            // before the reload finishes.
            if (sender is PaymentArrangementDataSyncService)
                LoadData();
        }

        public override async Task LoadData()
        {
            // Every assignment below raises change notification or replaces a bound collection, so
            // the whole rebuild is marshalled onto the UI thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                PrimaryLastBill = SessionInfo.PrimaryAccountLastBill;

                // Reset first, so the list is emptied when the repository returns null or nothing.
                UpcomingDirectDebitPayments = new ObservableCollection<UpcomingPayment>();
                var upcomingDirectDbitPayments = DataRepositoryService.PaymentArrangementRepository.GetDirectDebitPayments(SessionInfo.PrimaryAccountNumber);
                // A null or empty result leaves the flag false. Count() may enumerate the sequence
                // once, and Select below enumerates it again.
                HasUpcomingDirectDebitPayments = upcomingDirectDbitPayments != null && upcomingDirectDbitPayments.Count() > 0;
                if (HasUpcomingDirectDebitPayments)
                {
                    // Each repository item becomes an UpcomingPayment, with DueDate mapped to
                    // PaymentDateTime and the description kept as given.
                    UpcomingDirectDebitPayments = new ObservableCollection<UpcomingPayment>(
                        upcomingDirectDbitPayments.Select(directDebitPayment =>
                        new UpcomingPayment
                        {
                            Amount      = directDebitPayment.Amount,
                            PaymentDateTime = directDebitPayment.DueDate,
                            Description = directDebitPayment.Description
                        }));
                }

                var futurePaymentArrangement = SessionInfo.PrimaryAccount.FuturePaymentArrangements;

                // An arrangement takes precedence: when it is present, extension and standard
                // payments are not shown, even if the arrangement has no future entries.
                if (SessionInfo.PrimaryAccount.HasPaymentArrangement)
                {
                    UpcomingPayments = futurePaymentArrangement.Select(pa =>
                        new UpcomingPayment
                        {
                            Amount = pa.Amount,
                            PaymentDateTime = pa.DueDate,
                            Description = "Payment arrangement"
                        }).ToObservableCollection();
                    // False when the arrangement has no future entries, so the section can hide
                    // even though an arrangement exists.
                    HasUpcomingPaymentPlans = UpcomingPayments.Count > 0;

                }
                else
                {
                    UpcomingPayments = new ObservableCollection<UpcomingPayment>();
                    if (SessionInfo.PrimaryAccount.HasPaymentExtension)
                    {
                        // The extension entry shows the overdue amount, not the total owing, dated
                        // on the extension date.
                        var upcomingPayment = new UpcomingPayment
                        {
                            Amount = SessionInfo.PrimaryAccount.Overdue,
                            PaymentDateTime = SessionInfo.PrimaryAccount.PaymentExtension.Value,
                            Description = "Payment extension"
                        };
                        UpcomingPayments.Add(upcomingPayment);
                        // Always true here, since exactly one item was just added.
                        HasUpcomingPaymentPlans = UpcomingPayments.Count > 0;
                    }
                    else
                    {
                        // Two gates apply. The session's total owing must be positive first, and
                        // then the account's own TotalOwing is checked again. For example, a
                        // session total of 50 with an account total of 0 ends with the flag false
                        // and an empty list.
                        HasUpcomingPaymentPlans = SessionInfo.PrimaryAccountTotalOwing.IsPositive();
                        if (HasUpcomingPaymentPlans)
                        {
                            var totalOwing = SessionInfo.PrimaryAccount.TotalOwing;
                            HasUpcomingPaymentPlans = totalOwing.IsPositive();
                            if (HasUpcomingPaymentPlans)
                            {
                                var upcomingPayment = new UpcomingPayment { Amount = totalOwing, PaymentDateTime = SessionInfo.PrimaryAccount.StatementDueDate, Description = "Standard payment due" };
                                if (SessionInfo.PrimaryAccountLastBillDate.HasValue)
                                {
                                    // When a last bill date is known, it overrides the statement
                                    // due date with that date plus the grace period. Without one,
                                    // the statement due date stays.
                                    upcomingPayment.PaymentDateTime = SessionInfo.PrimaryAccountLastBillDate.Value.AddDays(LatePaymentArrangementGracePeriod);
                                }

                                // At most one standard entry is ever added, and only when both
                                // totals are positive.
                                UpcomingPayments.Add(upcomingPayment);
                            }
                        }
                    }
                }
            });
        }
    }

}
