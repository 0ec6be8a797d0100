/*
 * Backs an app feedback form: it loads a topic and sub-topic tree from a JSON help message,
 * pre-fills contact details from the session, and posts the completed form through the data sync
 * service. The parsed tree feeds TopicPicker, and SelectedTopic drives SubTopicPicker, which is
 * recomputed from that same tree on each read. Navigation can pass a NavigationTypeInputParameter
 * naming a topic and sub-topic by Id. Init stores it, and the selection is applied at once if the
 * view is already showing, or else on the next ViewIsAppearing; the _isInitialising and
 * _isActiveView flags decide which. After a successful send, or on the reset command,
 * PrePopulateFields restores the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class UserFeedbackPageModel : BasePageModel
    {
        /// <summary>
        /// Ratings at or above this value (4 or 5 stars) mark the app-store rating as done and
        /// offer the store review; lower ratings only get a thank-you alert.
        /// </summary>
        private const int MinRatingThresholdForAppStore = 4;

        public ICommand SendFeedbackCommand
        {
            get => _sendFeedbackCommand;
            protected set
            {
                if (Equals(_sendFeedbackCommand, value)) return;
                _sendFeedbackCommand = value;
                OnPropertyChanged(nameof(SendFeedbackCommand));
            }
        }

        public ICommand ResetCommand
        {
            get => _resetCommand;
            protected set
            {
                if (Equals(_resetCommand, value)) return;
                _resetCommand = value;
                OnPropertyChanged(nameof(ResetCommand));
            }
        }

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
        /// True when there is no account number to show: the user is logged out, or the session's
        /// primary account number is null or empty. It raises no change notification of its own.
        /// </summary>
        public bool HasNoAccountNumber => SessionInfo.UserInfo.IsLoggedOut ||
                                          string.IsNullOrEmpty(SessionInfo.PrimaryAccountNumber);

        public string ContactName
        {
            get => _contactName;
            set
            {
                if (string.Equals(_contactName, value ,StringComparison.Ordinal)) return;
                _contactName = value;
                OnPropertyChanged(nameof(ContactName));
            }
        }

        public string PreferredContact
        {
            get => _preferredContact;
            set
            {
                if (string.Equals(_preferredContact, value, StringComparison.Ordinal)) return;
                _preferredContact = value;
                OnPropertyChanged(nameof(PreferredContact));
            }
        }

        /// <summary>
        /// Computed from CommentEditor, whose setter raises this property's change notification.
        /// </summary>
        public bool IsCommentEmpty => string.IsNullOrEmpty(CommentEditor);

        public int StarRating
        {
            get => _starRating;
            set
            {
                if (_starRating == value) return;
                // StarRatingText is recomputed on every change; any value outside 1 to 5, such as
                // 0, gives the prompt text.
                StarRatingText = TranslateRatingText(value);
                _starRating = value;
                OnPropertyChanged(nameof(StarRating));
            }
        }

        public string StarRatingText
        {
            get => _starRatingText;
            set
            {
                if (string.Equals(_starRatingText, value, StringComparison.Ordinal)) return;
                _starRatingText = value;
                OnPropertyChanged(nameof(StarRatingText));
            }
        }

        public List<string> TopicPicker
        {
            get => _topicPicker;
            set
            {
                if (Equals(TopicPicker, value)) return;
                _topicPicker = value;
                OnPropertyChanged(nameof(TopicPicker));
            }
        }

        /// <summary>
        /// Recomputed on each read from the loaded topic tree. It returns the names of the
        /// sub-topics under the topic whose Name equals SelectedTopic, or null when no topic is
        /// selected or none matches. Its change notification comes from the SelectedTopic setter.
        /// </summary>
        public List<string> SubTopicPicker
        {
            get
            {
                List<string> subList = null;

                if (!string.IsNullOrEmpty(SelectedTopic))
                {
                    var topic = _feedbackTopics.Topic.Where(t => t.Name == SelectedTopic).FirstOrDefault();

                    if (topic != null) subList = topic.Subtopic.Select(st => st.Name).ToList();

                    return subList;
                }

                return subList;
            }
        }

        public string SelectedTopic
        {
            get => _selectedTopic;
            set
            {
                if (string.Equals(_selectedTopic, value, StringComparison.Ordinal)) return;
                _selectedTopic = value;
                // SubTopicPicker and IsTopicSelected are both computed from SelectedTopic, so they
                // are notified here as well.
                OnPropertyChanged(nameof(SubTopicPicker));
                OnPropertyChanged(nameof(IsTopicSelected));
                OnPropertyChanged(nameof(SelectedTopic));
            }
        }

        public string SelectedSubTopic
        {
            get => _selectedSubTopic;
            set
            {
                if (string.Equals(_selectedSubTopic, value, StringComparison.Ordinal)) return;
                _selectedSubTopic = value;
                OnPropertyChanged(nameof(IsSubTopicSelected));
                OnPropertyChanged(nameof(SelectedSubTopic));

                // An empty or whitespace sub-topic leaves SubTopicText unchanged. Otherwise the
                // topic and sub-topic are found by display name and then compared by Id, so the
                // hint depends on the Ids and not on the visible names.
                if (!string.IsNullOrWhiteSpace(_selectedSubTopic))
                {
                    var topic = _feedbackTopics.Topic.Where(t => t.Name == SelectedTopic).FirstOrDefault();
                    var subTopic = topic.Subtopic.Where(st => st.Name == _selectedSubTopic).FirstOrDefault();

                    // Only the sub-topic UpdateMyDetails under the topic RequestAssistance shows
                    // the hint; any other pair sets the text to an empty string.
                    if (topic.Id == "RequestAssistance" &&
                        subTopic.Id == "UpdateMyDetails")
                        SubTopicText =
                            "Please provide your new email or phone number below to update your account";
                    else
                        SubTopicText = string.Empty;
                }
            }
        }

        public string SubTopicText
        {
            get => _subTopicText;
            set
            {
                if (string.Equals(_subTopicText, value, StringComparison.Ordinal)) return;
                _subTopicText = value;
                OnPropertyChanged(nameof(SubTopicText));
            }
        }

        public bool IsTopicSelected => !string.IsNullOrEmpty(SelectedTopic);

        public bool IsSubTopicSelected => !string.IsNullOrEmpty(SelectedSubTopic);

        public string CommentEditor
        {
            get => _commentEditor;
            set
            {
                if (string.Equals(_commentEditor, value, StringComparison.Ordinal)) return;
                _commentEditor = value;
                OnPropertyChanged(nameof(IsCommentEmpty));
                OnPropertyChanged(nameof(CommentEditor));
            }
        }

        public UserFeedbackPageModel()
            : base(NavPageNames.UserFeedbackForm)
        {
            Title = "App feedback";

            InitialiseCommands();
            PrePopulateFields();

            try
            {
                // If the lookup returns nothing, the error is logged and _feedbackTopics stays
                // null. The TopicPicker line then throws, and the catch shows the unavailable
                // alert; a JSON parse error takes the same path.
                var feedbackJson = ConfigInfo.LookupHelpMessage("Feedback_TopicList");

                if (!string.IsNullOrEmpty(feedbackJson))
                    _feedbackTopics = JsonConvert.DeserializeObject<FeedbackTopics>(feedbackJson);
                else
                    Logging.GetInstance()
                        .Log(Logging.Level.Error, "Feedback_TopicList not found in string table");

                TopicPicker = _feedbackTopics.Topic.Select(t => t.Name).ToList();
            }
            catch
            {
                PopUpService.Alert("Feedback temporarily not available", "Ok");
            }
        }

        private void InitialiseCommands()
        {
            SendFeedbackCommand = new Command(async () => { await SendFeedback(); });
            // Reset reuses PrePopulateFields, the same routine that runs after a successful send.
            ResetCommand = new Command(PrePopulateFields);
        }

        public override void Init(object parameter)
        {
            base.Init(parameter);

            // Only a NavigationTypeInputParameter starts topic pre-selection. Both selections are
            // cleared first, and the rest waits for ViewIsAppearing unless the view is already
            // active.
            if (parameter != null && parameter is NavigationTypeInputParameter)
            {
                _initParameter = parameter as NavigationTypeInputParameter;
                _isInitialising = true;
                SelectedTopic = string.Empty;
                SelectedSubTopic = string.Empty;
                if (_isActiveView) FinishInitAfterAppearing();
            }
        }

        private void FinishInitAfterAppearing()
        {
            // The passed Topic and SubTopic are matched against Ids, then selected by Name,
            // because the pickers and setters work with names. Example: Topic RequestAssistance
            // with SubTopic UpdateMyDetails selects those entries' names, and through the
            // SelectedSubTopic setter this shows the update-details hint.
            var topic = _feedbackTopics?.Topic?.Where(t => t.Id == _initParameter.Topic).FirstOrDefault();

            if (topic != null)
            {
                // This must come before the selection, because PrePopulateFields sets
                // SelectedTopic to null.
                PrePopulateFields();
                SelectedTopic = topic.Name;
                
                var subTopic = topic.Subtopic.Where(st => st.Id == _initParameter.SubTopic).FirstOrDefault();
                if (subTopic != null)
                    SelectedSubTopic = subTopic.Name;
                else
                    Logging.GetInstance()
                        .Log(Logging.Level.Error, "Feedback sub-topic not found", _initParameter.SubTopic);
            }
            else
            {
                Logging.GetInstance().Log(Logging.Level.Error, "Feedback topic not found", _initParameter.Topic);
            }

            // The flag is cleared whether or not a match was found, so a later appearance does not
            // repeat the lookup.
            _isInitialising = false;
        }

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Records visibility, so Init can tell whether to apply the passed topic now or leave
            // it to this method.
            _isActiveView = true;
            base.ViewIsAppearing(sender, e);
            if (_isInitialising) FinishInitAfterAppearing();
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            _isActiveView = false;
            base.ViewIsDisappearing(sender, e);
        }

        private void PrePopulateFields()
        {
            // The setter ignores equal values, so stepping through 1 guarantees that setting 0
            // really changes the rating and its text, even when the rating is already 0.
            StarRating = 1; // Force partial reset
            StarRating = 0; // Valid value

            // Logged-in users get their name, primary account number and the first non-empty of
            // email, home, mobile and work phone. If all four are empty, PreferredContact keeps
            // its previous value.
            if (!SessionInfo.UserInfo.IsLoggedOut)
            {
                ContactName = SessionInfo.UserInfo.Name;
                AccountNumber = SessionInfo.PrimaryAccountNumber;

                if (!string.IsNullOrEmpty(SessionInfo.UserInfo.Email)) // Use email if available
                    PreferredContact = SessionInfo.UserInfo.Email;
                else if (!string.IsNullOrEmpty(SessionInfo.UserInfo.HomePhone))
                    PreferredContact = SessionInfo.UserInfo.HomePhone;
                else if (!string.IsNullOrEmpty(SessionInfo.UserInfo.MobilePhone))
                    PreferredContact = SessionInfo.UserInfo.MobilePhone;
                else if (!string.IsNullOrEmpty(SessionInfo.UserInfo.WorkPhone))
                    PreferredContact = SessionInfo.UserInfo.WorkPhone;
            }
            else
            {
                ContactName = string.Empty;
                AccountNumber = string.Empty;
                PreferredContact = string.Empty;
            }

            // Setting the topic to null also refreshes SubTopicPicker, which then reads as null.
            SelectedTopic = null;
            CommentEditor = string.Empty;
        }

        private string TranslateRatingText(int? starRating)
        {
            switch (starRating)
            {
                case 1:
                    return "Poor";
                case 2:
                    return "Fair";
                case 3:
                    return "Good";
                case 4:
                    return "Great";
                case 5:
                    return "Excellent";
                default:
                    return "Rate our app";
            }
        }

        /// <summary>
        /// Passes whenever CommentEditor is non-empty; this is the only field it checks.
        /// </summary>
        private bool ValidateMandatoryFields()
        {
            var isValid = false;

            if (!string.IsNullOrEmpty(CommentEditor)) isValid = true;

            return isValid;
        }

        private async Task SendFeedback()
        {
            // Any exception from building the request, sending it or showing the follow-up dialogs
            // lands in the catch, which shows a retry alert. The form then keeps its contents,
            // because PrePopulateFields runs only on the success path.
            try
            {
                if (ValidateMandatoryFields())
                {
                    IsBusy = true;

                    //Map AppInfo to feedback request data
                    var appInfo = Services.AppInfo.GetInstance();

                    // Device details come from AppInfo and Xamarin.Forms Device; the rest are the
                    // form fields as they stand.
                    var userFeedback = new DataSyncUserFeedbackRequest
                    {
                        AppVersionName = appInfo.AppVersionName,
                        DeviceModel = appInfo.DeviceModel,
                        DeviceOSVersion = appInfo.OSVersion,
                        DevicePlatform = Device.RuntimePlatform,
                        DeviceIdiom = Device.Idiom.ToString(),
                        DeviceId = appInfo.DeviceId,
                        ContactName = ContactName,
                        AccountNumber = AccountNumber,
                        PreferredContact = PreferredContact,
                        StarRating = StarRating,
                        SelectedTopic = SelectedTopic,
                        SelectedSubTopic = SelectedSubTopic,
                        CommentEditor = CommentEditor
                    };

                    await DataSyncService.GetInstance().SendUserFeedbackAsync(userFeedback);

                    var appRatingDoneKey = AppDataPersistenceKeys.AppStoreRatingDone.ToString();

                    // Example: a 4-star rating stores true under the AppStoreRatingDone key before
                    // asking, so the flag is set even if the user answers No. A 3-star rating gets
                    // only the plain thank-you alert.
                    if (userFeedback.StarRating >= MinRatingThresholdForAppStore)
                    {
                        Preferences.Set(appRatingDoneKey, true);

                        var askForReview = await PopUpService.Choice(
                            "Your feedback has been sent to Brightwater Energy.\n\nThank you!\n\nWould you also like to give us a review in the app store?",
                            "Yes", "No");

                        // IAppRating is resolved through the Xamarin.Forms DependencyService,
                        // which supplies the platform's implementation.
                        if (askForReview) DependencyService.Get<IAppRating>().RateApp();
                    }
                    else
                    {
                        await PopUpService.Alert("Your feedback has been sent.\n\nThank you!", "Ok");
                    }

                    PrePopulateFields();
                }
                else
                {
                    await PopUpService.Alert(
                        "Please select a feedback topic, sub-topic and enter a comment to send your feedback", "Ok");
                }
            }
            catch
            {
                await PopUpService.Alert("Oops, something went wrong sending your feedback.\n\nPlease try again",
                    "Ok");
            }

            // Runs after both the success and the failure paths, so the busy state is always
            // cleared.
            IsBusy = false;
        }

        /// <summary>
        /// Passed to Init; both fields hold Ids from the feedback topic JSON, not display names.
        /// </summary>
        public class NavigationTypeInputParameter
        {
            public string Topic;
            public string SubTopic;
        }

        private ICommand _sendFeedbackCommand;
        private ICommand _resetCommand;
        private string _accountNumber;
        private string _contactName;
        private string _preferredContact;
        private int _starRating;
        private string _starRatingText;
        private List<string> _topicPicker;
        private string _selectedTopic;
        private string _selectedSubTopic;
        private string _subTopicText;
        private string _commentEditor;

        /// <summary>
        /// The parsed topic tree, null if the JSON lookup found nothing. It is read by the pickers,
        /// the SelectedSubTopic setter and FinishInitAfterAppearing.
        /// </summary>
        private FeedbackTopics _feedbackTopics;

        private NavigationTypeInputParameter _initParameter;
        /// <summary>
        /// _isInitialising marks a navigation parameter that has not yet been applied;
        /// _isActiveView records whether the view is currently showing.
        /// </summary>
        private bool _isInitialising;
        private bool _isActiveView;
    }
}
