/*
 * Backs the page where a user picks a date range and requests their usage data. ViewIsAppearing
 * copies account and property details from SessionInfo, sets the earliest allowed start date, and
 * resets StartDate to it. The StartDate and EndDate setters adjust each other so the start never
 * ends up after the end. SubmitCommand sends the account number, consumer number and date range to
 * the data sync service, sets IsBusy while the request runs, and reports the outcome in a popup.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BralaVik.Models;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class DownloadMyUsagePageModel : BasePageModel
    {
        public DownloadMyUsagePageModel() : base(BralaVik.RestClient.HostApiData.NavPageNames.DownloadMyUsage)
        {
            Title = "Download my usage";
            InitialiseCommands();
        }

        #region Regular properties

        string accountName;
        public string AccountName
        {
            get { return accountName; }
            set
            {
                if (string.Equals(accountName, value, StringComparison.Ordinal)) return;
                accountName = value;
                OnPropertyChanged(nameof(AccountName));
            }
        }


        string accountNumber;
        public string AccountNumber
        {
            get { return accountNumber; }
            set
            {
                if (string.Equals(accountNumber, value, StringComparison.Ordinal)) return;
                accountNumber = value;
                OnPropertyChanged(nameof(AccountNumber));
            }
        }


        string primaryLocation;
        public string PrimaryLocation
        {
            get { return primaryLocation; }
            set
            {
                if (string.Equals(primaryLocation, value, StringComparison.Ordinal)) return;
                primaryLocation = value;
                OnPropertyChanged(nameof(PrimaryLocation));
            }
        }


        string propertyInfoString;
        public string PropertyInfoString
        {
            get { return propertyInfoString; }
            set
            {
                if (string.Equals(propertyInfoString, value, StringComparison.Ordinal)) return;
                propertyInfoString = value;
                OnPropertyChanged(nameof(PropertyInfoString));
            }
        }

        /// <summary>
        /// Both values are fixed at false; nothing in this class changes them.
        /// </summary>
        public bool ShowTotalOwing => false;
        public bool ShowOverdue => false;


        DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (value != _startDate)
                {
                    _startDate = value;
                    OnPropertyChanged(nameof(StartDate));

                    // Moving the start past the end drags the end forward to match. For example,
                    // with the end on day 10 and the start set to day 12, the end becomes day 12.
                    // The nested EndDate setter then finds the two dates equal, so it does not
                    // call back.
                    if (_startDate > _endDate)
                    {
                        EndDate = _startDate;
                    }
                }
            }
        }

        /// <summary>
        /// Defaults to yesterday, measured when the model is created. Because it uses DateTime.Now
        /// rather than Today, it also carries the current time of day.
        /// </summary>
        DateTime _endDate = DateTime.Now.AddDays(-1);
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (value != _endDate)
                {
                    _endDate = value;
                    OnPropertyChanged(nameof(EndDate));

                    // Mirror of the StartDate rule: an end moved before the start pulls the start
                    // back to it. The recursion stops after one step because the two dates are
                    // then equal.
                    if (_endDate < _startDate)
                    {
                        StartDate = _endDate;
                    }
                }
            }
        }

        DateTime minStartDate;
        public DateTime MinStartDate
        {
            get { return minStartDate; }
            set
            {
                if (DateTime.Equals(minStartDate, value)) return;
                minStartDate = value;
                OnPropertyChanged(nameof(MinStartDate));
            }
        }

        DateTime minEndDate;
        public DateTime MinEndDate
        {
            get { return minEndDate; }
            set
            {
                if (DateTime.Equals(minEndDate, value)) return;
                minEndDate = value;
                OnPropertyChanged(nameof(MinEndDate));
            }
        }

        /// <summary>
        /// Set to yesterday at construction, like maxEndDate; nothing in this class changes either
        /// maximum afterwards.
        /// </summary>
        DateTime maxStartDate = DateTime.Now.AddDays(-1);
        public DateTime MaxStartDate
        {
            get { return maxStartDate; }
            set
            {
                if (DateTime.Equals(maxStartDate, value)) return;
                maxStartDate = value;
                OnPropertyChanged(nameof(MaxStartDate));
            }
        }

        DateTime maxEndDate = DateTime.Now.AddDays(-1);
        public DateTime MaxEndDate
        {
            get { return maxEndDate; }
            set
            {
                if (DateTime.Equals(maxEndDate, value)) return;
                maxEndDate = value;
                OnPropertyChanged(nameof(MaxEndDate));
            }
        }

        #endregion

        #region Command properties
        ICommand _submitCommand;
        public ICommand SubmitCommand
        {
            get { return _submitCommand; }
            set
            {
                if (object.Equals(_submitCommand, value)) return;
                _submitCommand = value;
                OnPropertyChanged(nameof(SubmitCommand));
            }
        }
        #endregion

        #region Methods
        void InitialiseCommands()
        {
            SubmitCommand = new Command(async () => await SendingConfirmation());
        }

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            AccountName = SessionInfo.PrimaryAccountName;
            AccountNumber = SessionInfo.PrimaryAccountNumber;

            // Prefers the property's location, then the account's location. If both are null,
            // PrimaryLocation keeps its previous value.
            if (SessionInfo.PrimaryPropertyInfo?.Location != null)
            {
                PrimaryLocation = SessionInfo.PrimaryPropertyInfo.Location;
            }
            else if (SessionInfo.PrimaryAccountLocation != null)
            {
                PrimaryLocation = SessionInfo.PrimaryAccountLocation;
            }

            PropertyInfoString = SessionInfo.PrimaryPropertyInfo?.PropertyInfoString;

            DateTime entryDate = SessionInfo.PrimaryPropertyInfo?.EntryDate ?? DateTime.MinValue;    //If it's null, set a really low date so it instantly defaults to Today() - 180 days

            // The earliest start is the later of the entry date and 180 days ago. For example, a
            // property entered 30 days ago allows a start 30 days back, while one entered 400 days
            // ago is clamped to 180 days.
            MinStartDate = entryDate < DateTime.Now.AddDays(-180) ? DateTime.Now.AddDays(-180) : entryDate;
            MinEndDate = MinStartDate;

            // StartDate is set last, so any previous selection resets to the earliest allowed day.
            // EndDate changes only if it now falls before the start.
            StartDate = MinStartDate;            
        }

        async Task SendingConfirmation()
        {
            IsBusy = true;

            var response = await DataSyncService.GetInstance()
                                          .DownloadMyUsageResponseAsync(
                                              AccountNumber, SessionInfo.PrimaryPropertyInfo.ConsumerNumber,
                                               StartDate,
                                              EndDate);
            // A null response is reported as a failed request. A response whose ProcessResult is
            // anything other than exactly "Ok" is reported as usage being unavailable for the
            // chosen dates.
            if (response != null)
            {
                if (response.ProcessResult == "Ok")
                {
                    await PopUpService.Alert("Thank you. The usage information you requested has been sent to your registered email", "Ok");
                }
                else
                {
                    await PopUpService.Alert("Sorry, usage not available for selected dates.\n\nPlease try again later", "Ok");
                }
            }
            else
            {
                await PopUpService.Alert("Sorry, your request couldn't be processed.\n\nPlease try again later", "Ok");
            }

            IsBusy = false;
        }
        #endregion
    }
}
