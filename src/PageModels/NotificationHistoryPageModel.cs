/*
 * Lists stored notifications newest first and lets the user narrow them to one category chosen
 * from an action sheet, mark them all read, or open the feedback form for account help. LoadData
 * reads and sorts every notification on a worker task and rebuilds the category choices. It then
 * maps each notification that passes the filter to a display Notification with an account or
 * location label. A summary line counts shown against loaded items, plus unread ones. While the
 * page is visible, a repository change message triggers another LoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Page model for the notification list; SelectedCategoryToFilterBy keeps its value between
    /// loads and starts at the show-all label.
    /// </summary>
    public class NotificationHistoryPageModel : BasePageModel
    {
        private List<Notification> _notificationHistoryList;
        private bool _emptyList;
        private string _amountOutageText;
        private bool _hasUnreadNotifications;
        private ICommand _categoryFilterCommand;
        private ICommand _markAllAsReadCommand;
        private ICommand _feedbackNotificationAssistanceCommand;
        /// <summary>
        /// Category labels offered in the filter sheet; each LoadData rebuilds them from the loaded
        /// notifications.
        /// </summary>
        private List<string> _notificationCategories;
        private string _selectedCategoryToFilterBy = ShowAllCategories;
        /// <summary>
        /// Serves both as a category label and as the match-everything value in IsCategoryFiltered.
        /// </summary>
        private const string ShowAllCategories = "Show all notifications";

        /// <summary>
        /// Gets a fresh list on every load; object.Equals on a List compares references, so the
        /// change event always fires.
        /// </summary>
        public List<Notification> NotificationHistoryList
        {
            get => _notificationHistoryList;
            set
            {
                if (Equals(NotificationHistoryList, value))
                {
                    return;
                }

                _notificationHistoryList = value;
                OnPropertyChanged();
            }
        }

        public bool EmptyList
        {
            get => _emptyList;
            set
            {
                if (_emptyList == value)
                {
                    return;
                }

                _emptyList = value;
                OnPropertyChanged();
            }
        }

        public string AmountOutageText
        {
            get => _amountOutageText;
            set
            {
                if (string.Equals(_amountOutageText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _amountOutageText = value;
                OnPropertyChanged();
            }
        }

        public bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            set
            {
                if (_hasUnreadNotifications == value)
                {
                    return;
                }

                _hasUnreadNotifications = value;
                OnPropertyChanged();
            }
        }

        public ICommand CategoryFilterCommand
        {
            get => _categoryFilterCommand;
            set
            {
                if (Equals(CategoryFilterCommand, value))
                {
                    return;
                }

                _categoryFilterCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand MarkAllAsReadCommand
        {
            get => _markAllAsReadCommand;
            set
            {
                if (Equals(_markAllAsReadCommand, value))
                {
                    return;
                }

                _markAllAsReadCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand FeedbackNotificationAssistanceCommand
        {
            get => _feedbackNotificationAssistanceCommand;
            set
            {
                if (Equals(_feedbackNotificationAssistanceCommand, value))
                {
                    return;
                }

                _feedbackNotificationAssistanceCommand = value;
                OnPropertyChanged();
            }
        }

        public string SelectedCategoryToFilterBy
        {
            get => _selectedCategoryToFilterBy;
            set
            {
                if (string.Equals(_selectedCategoryToFilterBy, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedCategoryToFilterBy = value;
                OnPropertyChanged();
            }
        }

        public NotificationHistoryPageModel() : base(NavPageNames.NotificationHistory)
        {
            Title = "Notifications";
            InitialiseCommands();
        }

        private void InitialiseCommands()
        {
            CategoryFilterCommand = new Command(async () => await ShowCategoryFilter());
            MarkAllAsReadCommand = new Command(async () => await MarkAllAsRead());
            // Opens the feedback form with a fixed topic and subtopic for account assistance.
            FeedbackNotificationAssistanceCommand = new Command(async () => await NavigationService.GoToAsync(NavPageNames.UserFeedbackForm, new UserFeedbackPageModel.NavigationTypeInputParameter()
            {
                Topic = "RequestAssistance",
                SubTopic = "Account"
            }));
        }

        /// <summary>
        /// Marks every stored notification read, then reloads so the unread flags and count update
        /// straight away.
        /// </summary>
        private async Task MarkAllAsRead()
        {
            DataRepositoryService.NotificationRepository.MarkAllAsRead();
            await LoadData();
        }

        /// <summary>
        /// The worker stage gathers data; the mapping stage runs after the await and awaits a
        /// location lookup for each non-statement notification that passes the filter.
        /// </summary>
        public override async Task LoadData()
        {
            List<Notification> tempNotificationHistoryList = new List<Notification>();
            List<Data.Models.Notification> notificationHistoryList = null;
            // Show-all is always the first choice; the other labels follow in the order their
            // first notification appears in the sorted list.
            _notificationCategories = new List<string>() {ShowAllCategories};
            await Task.Run(() =>
            {
                // Sorted by ReceivedDT, newest first; ties fall back to CreatedDateTime, newest
                // first.
                notificationHistoryList = new List<Data.Models.Notification>(
                    DataRepositoryService.NotificationRepository.GetList("AllType")
                        .OrderByDescending(n => n.ReceivedDT).ThenByDescending(n => n.CreatedDateTime));

                // Several raw types share one label, so Contains keeps each label only once; for
                // example, BillingStatement and BillPrediction together add only "Billing
                // notifications".
                foreach (var notification in notificationHistoryList)
                {
                    string filterCategory = GetFilterCategoryName(notification.Type);
                    if (!_notificationCategories.Contains(filterCategory))
                    {
                        _notificationCategories.Add(filterCategory);
                    }
                }
            });
            foreach (var notification in notificationHistoryList)
            {
                // Filtering happens here, after the categories were collected, so the sheet still
                // lists categories hidden by the current filter.
                if (IsCategoryFiltered(notification.Type))
                {
                    Notification notificationModel = new Notification()
                    {
                        NotificatioId = notification.NotificatioId,
                        Type = notification.Type,
                        Title = notification.Title,
                        Body = notification.Body,
                        IdentificationString = string.Empty,
                        ReceivedDT = notification.ReceivedDT,
                        CreatedDT = notification.CreatedDateTime,
                        NotificationParameterJson =  notification.NotificationParameterJson,
                        AcknowledgementDateTime = notification.AcknowledgementDateTime,
                        HasNotBeenReadYet = notification.HasNotBeenReadYet
                    };
                    // Statement notifications are labelled with the account that owns the
                    // statement; the statement id comes from the parameter JSON and is 0 when that
                    // JSON is missing.
                    if (notification.Type == "BillingStatement")
                    {
                        string accountNumber = DataRepositoryService.StatementRepository.GetAccountNumber(NotificationDetailPageModel.GetStatementIdFromNotificationParameter(notification.NotificationParameterJson));
                        // If no account is found, the label stays empty rather than showing
                        // "Account #" on its own.
                        if (!string.IsNullOrEmpty(accountNumber))
                        {
                            notificationModel.IdentificationString = "Account #" + accountNumber;
                        }
                    } 
                    else
                    {
                        // Other types are labelled with the location for the consumer number in
                        // their parameter JSON; an empty number is still passed to the lookup.
                        notificationModel.IdentificationString = await SessionInfo.GetLocationByNMI(NotificationDetailPageModel.GetNMIFromNotificationParameter(notification.NotificationParameterJson));
                    }
                    // Billing statements are left out for prepaid sessions, even though they were
                    // already counted in the category list and in the total below.
                    if (IsNotPrepaid || notification.Type != "BillingStatement")
                    {
                        tempNotificationHistoryList.Add(notificationModel);
                    }
                }
            }

            // EmptyList ends up true whenever nothing survives the filter and the prepaid
            // exclusion, even if notifications are stored.
            EmptyList = true;
            // Show up list
            if (tempNotificationHistoryList.Count > 0)
            {
                EmptyList = false;
            }

            // Text for amount of notifications, e.g Showing 3 out of 5 (1 unread)
            var notificationsUnreadAmount = DataRepositoryService.NotificationRepository.AmountOfUnreadNotifications();
            // The unread count comes from the repository, not from the shown list, so it can
            // include notifications hidden by the filter.
            HasUnreadNotifications = notificationsUnreadAmount > 0;

            // The total counts every loaded notification; with the billing filter, 2 matches out
            // of 7 stored gives "Showing 2 out of 7".
            AmountOutageText = string.Format("Showing {0} out of {1}", tempNotificationHistoryList.Count, notificationHistoryList.Count);
            if (HasUnreadNotifications)
            {
                AmountOutageText += string.Format(" ({0} unread)", notificationsUnreadAmount);
            }

            // Set last, so the list appears after the empty flag and the summary text are ready.
            NotificationHistoryList = tempNotificationHistoryList;
        }

        /// <summary>
        /// Marks the item read on the model and in storage before opening its detail page, which
        /// receives this same Notification.
        /// </summary>
        public async Task SelectNotification(Notification selectedNotification)
        {
            selectedNotification.HasNotBeenReadYet = false;
            DataRepositoryService.NotificationRepository.MarkAsRead(selectedNotification.NotificatioId);
            await NavigationService.PushAsync<NotificationDetailPage>(selectedNotification);
        }

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The subscription lasts only while the page is visible, and each change message
            // starts a full reload.
            MessagingCenter.Subscribe<Data.NotificationRepository>(this, "NotificationsChangedMessage", async (obj) => { await LoadData(); });
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Paired with the subscribe above, so a hidden page no longer reloads on repository
            // changes.
            MessagingCenter.Unsubscribe<Data.NotificationRepository>(this, "NotificationsChangedMessage");
        }

        /// <summary>
        /// Maps raw notification types to filter labels; the six prepaid types all share "Meter
        /// notifications".
        /// </summary>
        private string GetFilterCategoryName(string rawCategory)
        {
            switch (rawCategory)
            {
                case "GeneralAlert":
                    return "General notifications";
                case "AllType":
                    return ShowAllCategories;
                case "Outage":
                    return "Outages notifications";
                case "BillingStatement":
                case "BillPrediction":
                    return "Billing notifications";
                case "UsageExceeded":
                case "ReduceUsage":
                    return "Usage notifications";
                case "Prepaid_LowCredit":
                case "Prepaid_RebateApplied":
                case "Prepaid_Payment":
                case "Prepaid_Disconnecting":
                case "Prepaid_Reconnect":
                case "Prepaid_General":
                    return "Meter notifications";
            }
            
            // An unknown type becomes its own label, so it shows up under its raw name in the
            // filter sheet.
            return rawCategory;
        }

        private bool IsCategoryFiltered(string rawCategory)
        {
            // Check if this category is part of the filter
            string filterCategory = GetFilterCategoryName(rawCategory);
            // Matches the selected label exactly, or lets everything through when show-all is
            // selected.
            if (SelectedCategoryToFilterBy == filterCategory || SelectedCategoryToFilterBy == ShowAllCategories)
            {
                return true;
            }
            return false;
        }

        private async Task ShowCategoryFilter()
        {
            string categorySelected = await PopUpService.DisplayActionSheet("Choose a filter", "Cancel", null, _notificationCategories.ToArray());
            // Both null and the "Cancel" text count as no choice, leaving the filter and the list
            // unchanged.
            if (categorySelected != null && categorySelected != "Cancel")
            {
                SelectedCategoryToFilterBy = categorySelected;
                await LoadData();
            }

        }
    }
}
