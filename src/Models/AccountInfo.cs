using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BralaVik.Data.Models;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using static BralaVik.Services.DataRepositoryService;

namespace BralaVik.Models
{
    public class AccountInfo
    {
        /// <summary>
        /// AmountAlreadyPaid matches group headers against this text by exact string equality, so
        /// headers built with any other wording are not counted.
        /// </summary>
        public static readonly string MagicTransactionsSinceLastBillDesc = "Transactions since last bill";
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string PaymentNumber { get; set; }
        /// <summary>
        /// Only the first property's location is used, even when there are several.
        /// </summary>
        public string Location
        {
            get
            {
                string returnValue = @"No location defined";
                if (Properties != null && Properties.Count > 0)
                {
                    returnValue = Properties[0].Location;
                }
                return returnValue;
            }
        }
        /// <summary>
        /// Account delivery channel type.  If "Email", then we can expect a value for DeliveryAddress
        /// </summary>
        public string DeliveryChannelType { get; set; }
        public string DeliveryAddress { get; set; }
        public string CurrentBillingAddress { get; set; }
        /// <summary>
        /// Account "current billing" channel type.  If "Email", then we can expect a value for CurrentBillingAddress
        /// </summary>
        public string CurrentBillingChannelType { get; set; }

        // Tariff contract for account
        public List<AccountProperty> Properties { get; set; }

        public ObservableCollection<Grouping<TransactionGroupHeader, TransactionHistoryItem>> TransactionHistoryGroup { get; set; }
        /// <summary>
        /// This starts as an empty list, so the properties below throw only after it has been set
        /// to null.
        /// </summary>
        public List<PaymentArrangement> PaymentArrangements { get; set; } = new List<PaymentArrangement>();
        public List<Statement> StatementList { get; set; } = new List<Statement>();
        public double Overdue { get; set; }
        public double TotalOwing { get; set; }
        public double LastBill { get; set; }
        /// <summary>
        /// This reads the repository on every access and falls back to 0 when no balance is stored
        /// for AccountNumber.
        /// </summary>
        public double PrepaidBalance
        {
            get
            {
                return PrepaidBalanceRepository.GetBalance(AccountNumber)?.AccountBalance ?? 0;
            }
        }

        public DateTime? PaymentExtension { get; set; }
        public DateTime LastBillDate { get; set; }
        public DateTime StatementDueDate { get; set; }
        public DateTime? EarliestOverdueDate { get; set; }

        /// <summary>
        /// Better not call this unless PaymentArrangements is filled (i.e., calling this after GetAccountOverview and GetAccountPaymentArrangementList).
        /// </summary>
        public IEnumerable<PaymentArrangement> FuturePaymentArrangements
        {
            get
            {
                if (PaymentArrangements == null)
                {
                    throw new AggregateException(@"PaymentArrangements must be set to use this property");
                }
                
                // Due today still counts as future. The query is deferred, so each enumeration
                // compares against the date at that moment.
                return PaymentArrangements.Where(pa => pa.DueDate >= DateTime.Today);
            }
        }

        /// <summary>
        /// This will only work properly if PaymentArrangements is set.  Call GetAccountPaymentArrangementList once, and you can use
        /// this property of the AccountInfo as often as you want.
        /// Every payment arrangement for this account and this person (might just be a multi-account).
        /// </summary>
        public double TotalArrangmentPayment    
        {
            get
            {
                if (PaymentArrangements == null)
                {
                    throw new AggregateException(@"PaymentArrangements must be set to use this property");                    
                }
                // Only future arrangements are summed. If none are due today or later, the sum is
                // 0.
                return PaymentArrangements.Any() ? FuturePaymentArrangements.Select(pa => pa.Amount).Sum() : 0;
            }
        }

        /// <summary>
        /// This will only work properly if PaymentArrangements is set.  Call GetAccountPaymentArrangementList once, and you can use
        /// this property of the AccountInfo as often as you want.
        /// </summary>
        public bool HasPaymentArrangement 
        {
            get
            {
                if (PaymentArrangements == null)
                {
                    throw new AggregateException(@"PaymentArrangements must be set to use this property");
                }
                
                return PaymentArrangements != null && FuturePaymentArrangements.Any();
            }
        }

        public bool HasUpcomingDirectDebitPayments
        {
            get
            {
                return PaymentArrangementRepository.HasUpcomingDirectDebitPayments(AccountNumber);
            }
        }
        
        public ObservableCollection<TransactionListData> TransactionData { get; private set; } = new ObservableCollection<TransactionListData>();
        public ObservableCollection<TransactionHistoryItem> StatementData { get; } = new ObservableCollection<TransactionHistoryItem>();

        /// <summary>
        /// The field reference is fixed, but its contents can still be changed.
        /// </summary>
        public readonly ObservableCollection<PowerUsageChart> PeriodUsage = new ObservableCollection<PowerUsageChart>();

        public bool HasPaymentExtension
        {
            get
            {
                return PaymentExtension != null;
            }
        }

        /// <summary>
        /// Every condition must hold. A prepaid account or a non-positive Overdue short-circuits
        /// before the arrangement check, which throws when PaymentArrangements is null, and before
        /// the repository lookup.
        /// </summary>
        public bool ShowOverdue 
        { 
            get
            {
                return !HasPrepaidProperty() && Overdue.IsPositive() && !HasPaymentArrangement && !HasPaymentExtension && !HasUpcomingDirectDebitPayments;
            }
        }
        /// <summary>
        /// ShowOverdue and ShowTotalOwing are never both true, and both are false for an account
        /// with a prepaid property.
        /// </summary>
        public bool ShowTotalOwing 
        { 
            get
            {
                // For whatever ridiculous reason, we want to show this when there is no overdue.
                // Yes, if TotalOwing is negative, we'll show that.
                return !HasPrepaidProperty() && !ShowOverdue;
            }
        }

        public bool HasRenewableData { get; set; }

        private bool HasPrepaidProperty()
        {
            bool returnValue = false;
            if (Properties != null)
            {
                foreach (var property in Properties)
                {
                    // The comparison is exact and case-sensitive, and the first match ends the
                    // loop.
                    if (@"Prepaid" == property.ContractType)
                    {
                        returnValue = true;
                        break;
                    }
                }
            }

            return returnValue;
        }

        private bool IsToday(DateTime time)
        {
            return time.Day == DateTime.Now.Day && time.Month == DateTime.Now.Month && time.Year == DateTime.Now.Year;
        }

        /// <summary>
        /// Sums only negative amounts, the credits, in groups whose header text is exactly
        /// MagicTransactionsSinceLastBillDesc, so the result is zero or negative. Items -50, 120
        /// and -20 give -70.
        /// </summary>
        public double AmountAlreadyPaid
        {
            get
            {
                double sum = 0;
                if (TransactionHistoryGroup?.Count > 0)
                {
                    foreach (var grouping in TransactionHistoryGroup)
                    {
                        if (grouping.Key.StatementDesc == MagicTransactionsSinceLastBillDesc)
                        {
                            foreach (var transactionHistoryItem in grouping)
                            {
                                if (transactionHistoryItem.Amount < 0)
                                {
                                    sum += transactionHistoryItem.Amount;
                                }
                            }
                        }
                    }
                }
                return sum;
            }
        }
    }
}
