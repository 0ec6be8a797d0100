using BralaVik.Helpers;
using System;
using System.ComponentModel;

namespace BralaVik.Models
{
    /// <summary>
    /// State for one power purchase, shared through Instance. Setters skip unchanged values and
    /// also raise events for the derived read-only properties.
    /// </summary>
    public class BuyPowerModel : INotifyPropertyChanged
    {
        #region SingletonImplementation
        private static BuyPowerModel _instance;

        public static BuyPowerModel Instance
        {
            get { return _instance ?? (_instance = new BuyPowerModel()); }
        }

        /// <summary>
        /// The next Instance read builds a fresh, empty model. Objects already holding the old one
        /// keep it.
        /// </summary>
        public static void Clear()
        {
            _instance = null;
        }
        #endregion SingletonImplementation

        public BuyPowerModel()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The consumer's account number
        /// </summary>
        public string AccountNumber
        {
            get => _accountNumber;
            set
            {
                if (string.Equals(_accountNumber, value, StringComparison.Ordinal)) return;
                _accountNumber = value;
                OnPropertyChanged(nameof(AccountNumber));
            }
        }

        /// <summary>
        /// The amount entered to buy power
        /// </summary>
        public double Amount
        {
            get => _amount;
            set
            {
                // Exact double comparison, so any difference, however small, raises the events.
                if (_amount == value) return;
                _amount = value;

                // MeterCredit is Amount minus Fee, so it must be re-announced here. For example,
                // Amount 50.00 with Fee 1.50 gives 48.50.
                OnPropertyChanged(nameof(MeterCredit));
                OnPropertyChanged(nameof(Amount));
            }
        }

        /// <summary>
        /// The dollar amount to be displayed to the user
        /// </summary>
        public string DisplayAmount
        {
            get => _displayAmount;
            set
            {
                // The check compares against the stored formatted text. Raw input whose formatted
                // form differs from it always passes and is reformatted.
                if (string.Equals(_displayAmount, value, StringComparison.Ordinal)) return;

                _displayAmount = InputFormatting.FormatToDollar(value);
                OnPropertyChanged(nameof(DisplayAmount));
                // Amount is parsed back from the formatted text, so both stay in step. Its setter
                // raises Amount and MeterCredit.
                Amount = InputFormatting.StripStringToDouble(_displayAmount);
            }
        }

        /// <summary>
        /// The payment provider transaction Id
        /// </summary>
        public string TransactionId
        {
            get => _transactionId;
            set
            {
                if (string.Equals(_transactionId, value, StringComparison.Ordinal)) return;
                _transactionId = value;
                OnPropertyChanged(nameof(TransactionId));
            }
        }

        /// <summary>
        /// The payment provider URL this buy power transaction originated from
        /// </summary>
        public string PaymentProviderURL
        {
            get => paymentProviderURL;
            set
            {
                if (string.Equals(paymentProviderURL, value, StringComparison.Ordinal)) return;
                paymentProviderURL = value;
                OnPropertyChanged(nameof(PaymentProviderURL));
            }
        }

        /// <summary>
        /// The receipt number
        /// </summary>
        public string ReceiptNumber
        {
            get => _receiptNumber;
            set
            {
                if (string.Equals(_receiptNumber, value, StringComparison.Ordinal)) return;
                _receiptNumber = value;
                // HaveReceipt is true whenever ReceiptNumber is not null, even when it is empty.
                // An empty number gives a filename with the prefix followed directly by ".pdf".
                OnPropertyChanged(nameof(HaveReceipt));
                OnPropertyChanged(nameof(ReceiptFilename));
                OnPropertyChanged(nameof(ReceiptNumber));
            }
        }

        /// <summary>
        /// The payment type
        /// </summary>
        public string CardType
        {
            get => _cardType;
            set
            {
                if (string.Equals(_cardType, value, StringComparison.Ordinal)) return;
                _cardType = value;

                // PaymentMethod joins CardType and CardNumber with a space. With both null it is a
                // single space.
                OnPropertyChanged(nameof(PaymentMethod));
                OnPropertyChanged(nameof(CardType));
            }
        }

        public string CardNumber
        {
            get => _cardNumber;
            set
            {
                if (string.Equals(_cardNumber, value, StringComparison.Ordinal)) return;
                _cardNumber = value;

                OnPropertyChanged(nameof(PaymentMethod));
                OnPropertyChanged(nameof(CardNumber));
            }
        }

        /// <summary>
        /// The transaction date and time
        /// </summary>
        public DateTime TransactionDateTime
        {
            get => _transactionDateTime;
            set
            {
                // DateTime equality compares ticks only, so a value differing just in Kind counts
                // as unchanged.
                if (DateTime.Equals(_transactionDateTime, value)) return;
                _transactionDateTime = value;

                OnPropertyChanged(nameof(PaymentDateDisplay));
                OnPropertyChanged(nameof(TransactionDateTime));
            }
        }

        /// <summary>
        /// The payment fee
        /// </summary>
        public double Fee
        {
            get => _fee;
            set
            {
                if (_fee == value) return;
                _fee = value;

                // Fee feeds MeterCredit, which must be re-announced here.
                OnPropertyChanged(nameof(MeterCredit));
                OnPropertyChanged(nameof(Fee));
            }
        }

        /// <summary>
        /// No derived property reads FeePercentage, so only its own event is raised.
        /// </summary>
        public double FeePercentage
        {
            get => _feePercentage;
            set
            {
                if (_feePercentage == value) return;
                _feePercentage = value;
                OnPropertyChanged(nameof(FeePercentage));
            }
        }

        /// <summary>
        /// The GST on the fee
        /// </summary>
        public double GST
        {
            // GST is not part of MeterCredit.
            get => _gst;
            set
            {
                if (_gst == value) return;
                _gst = value;
                OnPropertyChanged(nameof(GST));
            }
        }

        /// <summary>
        /// The URL for the receipt
        /// </summary>
        public string ReceiptURL
        {
            get => _receiptUrl;
            set
            {
                if (string.Equals(_receiptUrl, value, StringComparison.Ordinal)) return;
                _receiptUrl = value;
                OnPropertyChanged(nameof(ReceiptURL));
            }
        }

        /// <summary>
        /// Do we have a receipt number?
        /// </summary>
        public bool HaveReceipt => ReceiptNumber != null;

        /// <summary>
        /// Gets the 'card type' and 'masked card number'
        /// </summary>
        public string PaymentMethod => CardType + " " + CardNumber;

        ///<summary>
        ///Gets the payment date in the correct format
        ///to be displayed in the UI
        ///</summary>
        public string PaymentDateDisplay => DateTimeUtil.ToString(TransactionDateTime);

        ///<summary>
        ///Gets the amount of credit to be added to the meter
        ///that is derived by subtracting the payment provider
        ///fee from the entered amount.
        ///</summary>
        public double MeterCredit => Amount - Fee;

        /// <summary>
        /// The filename of the receipt PDF
        /// </summary>
        public string ReceiptFilename => "Sunvale_Energy_Receipt_" + ReceiptNumber + ".pdf";

        public bool HasPaidWithOtherCard
        {
            get => _hasPaidWithOtherCard;
            set
            {
                if (_hasPaidWithOtherCard == value) return;
                _hasPaidWithOtherCard = value;
                OnPropertyChanged(nameof(HasPaidWithOtherCard));
            }
        }

        #region PrivateMembers
        private string _accountNumber;
        private double _amount;
        private string _displayAmount;
        private string _transactionId;
        private string paymentProviderURL;
        private string _receiptNumber;
        private string _cardType;
        private string _cardNumber;
        private DateTime _transactionDateTime;
        private double _fee;
        private double _feePercentage;
        private double _gst;
        private string _receiptUrl;
        private bool _hasPaidWithOtherCard;
        #endregion PrivateMembers
    }
}
