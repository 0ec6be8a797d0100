/*
 * Backs the direct debit page, which shows at most one pay-by-the-due-date option and one
 * pay-as-you-go option for the session's primary account. LoadData runs on the main thread and
 * reads stored bank accounts, cards and direct debit options from the payment-options repository.
 * It takes the first option of each type and sets the flags, icons, description text and display
 * order the view binds to. Each delete command asks the user to confirm, removes the option, and
 * then calls LoadData again to refresh the page. GotNewData reloads whenever a payment-arrangement
 * sync service reports new data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using BralaVik.Pages;
using BralaVik.RestClient;
using BralaVik.Services;
using BralaVik.Data.Models;

namespace BralaVik.PageModels
{
    public class DirectDebitPageModel : BasePageModel
    {
       public DirectDebitPageModel() : base(BralaVik.RestClient.HostApiData.NavPageNames.DirectDebit)
        {
            Title = "Direct debit";

            InitCommands();
        }

        #region Command properties
        ICommand _addPayAsYouGoCommand;
        public ICommand AddPayAsYouGoCommand
        {
            get { return _addPayAsYouGoCommand; }
            set
            {
                if (object.Equals(_addPayAsYouGoCommand, value)) return;
                _addPayAsYouGoCommand = value;
                OnPropertyChanged(nameof(AddPayAsYouGoCommand));
            }
        }

        ICommand _deletePayAsYouGoCommand;
        public ICommand DeletePayAsYouGoCommand
        {
            get { return _deletePayAsYouGoCommand; }
            set
            {
                if (object.Equals(_deletePayAsYouGoCommand, value)) return;
                _deletePayAsYouGoCommand = value;
                OnPropertyChanged(nameof(DeletePayAsYouGoCommand));
            }
        }

        /// <summary>
        /// True only when the last LoadData found a PayAsYouGo option. Every load resets it to
        /// false before searching.
        /// </summary>
        bool _hasPayAsYouGoOption;
        public bool HasPayAsYouGoOption
        {
            get { return _hasPayAsYouGoOption; }
            set
            {
                if (_hasPayAsYouGoOption == value) return;
                _hasPayAsYouGoOption = value;
                OnPropertyChanged(nameof(HasPayAsYouGoOption));
            }
        }

        ImageSource _payAsYouGoIcon;
        public ImageSource PayAsYouGoIcon
        {
            get { return _payAsYouGoIcon; }
            set
            {
                if (object.Equals(_payAsYouGoIcon, value)) return;
                _payAsYouGoIcon = value;
                OnPropertyChanged(nameof(PayAsYouGoIcon));
            }
        }

        string _payAsYouGoDescription;
        public string PayAsYouGoDescription
        {
            get { return _payAsYouGoDescription; }
            set
            {
                if (string.Equals(_payAsYouGoDescription, value, StringComparison.Ordinal)) return;
                _payAsYouGoDescription = value;
                OnPropertyChanged(nameof(PayAsYouGoDescription));
            }
        }

        /// <summary>
        /// Holds the first stored option with OptionType "PayAsYouGo", or null. DeletePayAsYouGo
        /// reads its PaymentMethod and PaymentToken.
        /// </summary>
        DirectDebitOption _payAsYouGoOption;
        public DirectDebitOption PayAsYouGoOption
        {
            get { return _payAsYouGoOption; }
            set
            {
                if (object.Equals(_payAsYouGoOption, value)) return;
                _payAsYouGoOption = value;
                OnPropertyChanged(nameof(PayAsYouGoOption));
            }
        }


        ICommand _addPayByDueDateCommand;

        public ICommand AddPayByDueDateCommand
        {
            get { return _addPayByDueDateCommand; }
            set
            {
                if (object.Equals(_addPayByDueDateCommand, value)) return;
                _addPayByDueDateCommand = value;
                OnPropertyChanged(nameof(AddPayByDueDateCommand));
            }
        }

        ICommand _deletePayByTheDueDateCommand;

        public ICommand DeletePayByTheDueDateCommand
        {
            get { return _deletePayByTheDueDateCommand; }
            set
            {
                if (object.Equals(_deletePayByTheDueDateCommand, value)) return;
                _deletePayByTheDueDateCommand = value;
                OnPropertyChanged(nameof(DeletePayByTheDueDateCommand));
            }
        }

        bool _hasPayByTheDueDateOption;
        public bool HasPayByTheDueDateOption
        {
            get { return _hasPayByTheDueDateOption; }
            set
            {
                if (_hasPayByTheDueDateOption == value) return;
                _hasPayByTheDueDateOption = value;
                OnPropertyChanged(nameof(HasPayByTheDueDateOption));
            }
        }

        ImageSource _payByDueDateIcon;
        public ImageSource PayByDueDateIcon
        {
            get { return _payByDueDateIcon; }
            set
            {
                if (object.Equals(_payByDueDateIcon, value)) return;
                _payByDueDateIcon = value;
                OnPropertyChanged(nameof(PayByDueDateIcon));
            }
        }

        /// <summary>
        /// Always 0 or 1. LoadData sets this and PayByDueDateDisplayOrder as a swapped pair.
        /// </summary>
        int _payAsYouGoDisplayOrder;
        public int PayAsYouGoDisplayOrder
        {
            get { return _payAsYouGoDisplayOrder; }
            set
            {
                if (_payAsYouGoDisplayOrder == value) return;
                _payAsYouGoDisplayOrder = value;
                OnPropertyChanged(nameof(PayAsYouGoDisplayOrder));
            }
        }

        int _payByDueDateDisplayOrder;
        public int PayByDueDateDisplayOrder
        {
            get { return _payByDueDateDisplayOrder; }
            set
            {
                if (_payByDueDateDisplayOrder == value) return;
                _payByDueDateDisplayOrder = value;
                OnPropertyChanged(nameof(PayByDueDateDisplayOrder));
            }
        }
        /// <summary>
        /// False for "Prepaid" contracts and true for every other contract type, as set in
        /// LoadData.
        /// </summary>
        bool _showPayByDueDate;
        public bool ShowPayByDueDate
        {
            get { return _showPayByDueDate; }
            set
            {
                if (_showPayByDueDate == value) return;
                _showPayByDueDate = value;
                OnPropertyChanged(nameof(ShowPayByDueDate));
            }
        }
        DirectDebitOption _payByTheDueDateOption;
        public DirectDebitOption PayByTheDueDateOption
        {
            get { return _payByTheDueDateOption; }
            set
            {
                if (Equals(_payByTheDueDateOption, value)) return;
                _payByTheDueDateOption = value;
                OnPropertyChanged(nameof(PayByTheDueDateOption));
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Runs once, from the constructor. The add commands push their setup pages with a null
        /// argument. The delete commands run the confirm-and-remove flows below.
        /// </summary>
        void InitCommands()
        {
            AddPayByDueDateCommand = new Command(async () =>
                                         await NavigationService.PushAsync<PayByDueDateCardPage>(null));

            DeletePayByTheDueDateCommand = new Command(async () => await DeletePayByDueDate());            

            AddPayAsYouGoCommand = new Command(async () =>
                                         await NavigationService.PushAsync<PayAsYouGoFrequencyPage>(null));

            DeletePayAsYouGoCommand = new Command(async () => await DeletePayAsYouGo());
        }

        /// <summary>
        /// Cancels the pay-by-the-due-date option only if the user answers "Yes". Answering "No"
        /// changes nothing.
        /// </summary>
        async Task DeletePayByDueDate()
        {
            if (await PopUpService.Choice("Do you want to cancel your direct debit?", "Yes", "No"))
            {
                // The bank account itself is removed only when exactly one stored bank-account
                // option uses this token. For example, if pay-as-you-go debits the same account,
                // the count is 2 and the account is kept. A card option never removes a card here.
                if (PayByTheDueDateOption.PaymentMethod == "BankAccount" &&
                    (DataRepositoryService.StoredPaymentOptionsRepository.GetDirectDebitOptions(SessionInfo.PrimaryAccountNumber)).Where(
                        option => option.PaymentMethod == "BankAccount"
                        && option.PaymentToken == PayByTheDueDateOption.PaymentToken).Count() == 1
                    )
                {
                    DataRepositoryService.StoredPaymentOptionsRepository.RemoveBankAccount(PayByTheDueDateOption.PaymentToken);
                }

                // The option is removed whatever its payment method. LoadData then rebuilds the
                // flags and icons so the page reflects the deletion.
                DataRepositoryService.StoredPaymentOptionsRepository.RemoveDirectDebitOption(PayByTheDueDateOption);

                await LoadData();
            }
        }

        /// <summary>
        /// Same confirm, remove and reload flow as DeletePayByDueDate, applied to the pay-as-you-go
        /// option.
        /// </summary>
        async Task DeletePayAsYouGo()
        {
            if (await PopUpService.Choice("Do you want to cancel your direct debit?", "Yes", "No"))
            {
                if (PayAsYouGoOption.PaymentMethod == "BankAccount" &&
                   (DataRepositoryService.StoredPaymentOptionsRepository.GetDirectDebitOptions(SessionInfo.PrimaryAccountNumber)).Where(
                    option => option.PaymentMethod == "BankAccount"
                       && option.PaymentToken == PayAsYouGoOption.PaymentToken).Count() == 1
                   )
                {
                    DataRepositoryService.StoredPaymentOptionsRepository.RemoveBankAccount(PayAsYouGoOption.PaymentToken);
                }

                DataRepositoryService.StoredPaymentOptionsRepository.RemoveDirectDebitOption(PayAsYouGoOption);

                await LoadData();
            }
        }

        /// <summary>
        /// Only data from a PaymentArrangementDataSyncService triggers a reload. The returned task
        /// is not awaited, so this override returns before the reload finishes.
        /// </summary>
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            if (sender is PaymentArrangementDataSyncService)
            {
                LoadData();
            }
        }

        public override async Task LoadData()
        {
            // All repository reads and property changes happen inside
            // Device.InvokeOnMainThreadAsync, so bound properties change on the UI thread.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                // The flags are cleared first, so a type with no option found in this load ends up
                // hidden.
                HasPayAsYouGoOption = false;
                HasPayByTheDueDateOption = false;

                List<StoredBankAccount> bankAccounts = DataRepositoryService.StoredPaymentOptionsRepository.GetBankAccounts(SessionInfo.PrimaryAccountNumber).ToList();
                IEnumerable<StoredCreditCard> cards = DataRepositoryService.StoredPaymentOptionsRepository.GetCards(SessionInfo.PrimaryAccountNumber);
                List<DirectDebitOption> options = DataRepositoryService.StoredPaymentOptionsRepository
                                                      .GetDirectDebitOptions(SessionInfo.PrimaryAccountNumber);
                // The contract type decides both whether the due-date section shows and which
                // pay-as-you-go wording is used.
                if (SessionInfo.PrimaryPropertyInfo.ContractType == "Prepaid")
                {
                    ShowPayByDueDate = false;
                    PayAsYouGoDescription = "Nominate an amount and frequency to make regular payments towards your account. Payments will appear as credit on your meter";
                }
                else
                {
                    ShowPayByDueDate = true;
                    PayAsYouGoDescription = "Nominate an amount and frequency to make regular payments towards reducing your bill. Any remaining amount when the bill is issued will need to be paid by the due date";
                }


                // Only the first option of each type is used; any further options of that type are
                // ignored.
                PayByTheDueDateOption = options.Where(option => option.OptionType == "PayByTheDueDate").FirstOrDefault();
                if (PayByTheDueDateOption != null)
                {
                    HasPayByTheDueDateOption = true;

                    // The icon comes from the account's first stored bank account or card, not
                    // from the one matching the option's token. A payment method other than
                    // "BankAccount" or "Card" leaves the previous icon in place.
                    switch (PayByTheDueDateOption.PaymentMethod)
                    {
                        case "BankAccount":
                            PayByDueDateIcon = bankAccounts.FirstOrDefault().Icon();
                            break;
                        case "Card":
                            PayByDueDateIcon = cards.FirstOrDefault().Icon();
                            break;
                    }
                }

                PayAsYouGoOption = options.Where(option => option.OptionType == "PayAsYouGo").FirstOrDefault();
                if (PayAsYouGoOption != null)
                {
                    HasPayAsYouGoOption = true;

                    switch (PayAsYouGoOption.PaymentMethod)
                    {
                        case "BankAccount":
                            PayAsYouGoIcon = bankAccounts.FirstOrDefault().Icon();
                            break;
                        case "Card":
                            PayAsYouGoIcon = cards.FirstOrDefault().Icon();
                            break;
                    }
                }

                // Example: with only pay-as-you-go present, PayAsYouGo gets 0 and PayByDueDate
                // gets 1, so the existing option comes first. In every other case, including both
                // options or neither, pay-by-due-date gets 0.
                if (HasPayAsYouGoOption && !HasPayByTheDueDateOption)
                {
                    PayByDueDateDisplayOrder = 1;
                    PayAsYouGoDisplayOrder = 0;
                }
                else
                {
                    PayByDueDateDisplayOrder = 0;
                    PayAsYouGoDisplayOrder = 1;
                }
            });
        }
        #endregion
    }
}
