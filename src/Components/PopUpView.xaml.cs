using BralaVik.Services.Interfaces;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BralaVik.Components
{
    public partial class PopUpView : ContentView, IPopUpService
    {
        private string _popUpContent;
        public string PopUpContent
        {
            get => _popUpContent;
            set
            {
                // The ordinal check avoids change notifications, and the label re-rendering, when
                // the text is unchanged.
                if (string.Equals(_popUpContent, value, StringComparison.Ordinal))
                {
                    return;
                }
                _popUpContent = value;
                OnPropertyChanged(nameof(PopUpContent));
            }
        }

        private FormattedString _popUpFormattedContent;
        public FormattedString FormattedPopUpContent
        {
            get => _popUpFormattedContent;
            set
            {
                if (Equals(_popUpFormattedContent, value))
                {
                    return;
                }
                _popUpFormattedContent = value;
                OnPropertyChanged(nameof(FormattedPopUpContent));
            }
        }

        private bool _showPopUpAlert;
        public bool ShowPopUpAlert
        {
            get => _showPopUpAlert;
            set
            {
                if (_showPopUpAlert == value)
                {
                    return;
                }
                _showPopUpAlert = value;
                OnPropertyChanged(nameof(ShowPopUpAlert));
            }
        }

        private bool _answer;
        /// <summary>
        /// Reflects the last answer given, or the preset value for an alert.
        /// </summary>
        public bool IsDeclined => !_answer;
        public int AnimationDurationMs => 500;

        private TextType _textType;
        public TextType TextType
        {
            get => _textType;
            set
            {
                if (_textType == value)
                {
                    return;
                }
                _textType = value;
                OnPropertyChanged(nameof(TextType));
            }
        }

        private ICommand _acceptCommand;
        public ICommand AcceptCommand
        {
            get => _acceptCommand;
            set
            {
                if (Equals(_acceptCommand, value))
                {
                    return;
                }
                _acceptCommand = value;
                OnPropertyChanged(nameof(AcceptCommand));
            }
        }

        private ICommand _declineCommand;
        public ICommand DeclineCommand
        {
            get => _declineCommand;
            set
            {
                if (Equals(_declineCommand, value))
                {
                    return;
                }
                _declineCommand = value;
                OnPropertyChanged(nameof(DeclineCommand));
            }
        }

        private bool _canShowPopUp;
        private bool _readyToClose = true;
        private const int PollingTimeMs = 200;

        public PopUpView()
        {
            InitializeComponent();

            AcceptCommand = new Command(parameter => ExecuteAcceptedPopup());
            DeclineCommand = new Command(parameter => ExecuteDeclinedPopup());

            // The XAML bindings to ShowPopUpAlert and the commands resolve against this view.
            BindingContext = this;
        }

        public async Task Alert(string content, string acceptText)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (ShowPopUpAlert)
                {
                    return;
                }

                // Only one of the plain and formatted contents is set. The other is cleared so the
                // label shows the current message.
                TextType = TextType.Text;
                PopUpContent = content;
                FormattedPopUpContent = null;

                await AlertIntern(acceptText);
            });
        }

        public async Task AlertHtml(string content, string acceptText)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (ShowPopUpAlert)
                {
                    return;
                }

                TextType = TextType.Html;
                PopUpContent = content;
                FormattedPopUpContent = null;

                await AlertIntern(acceptText);
            });
        }

        /// <summary>
        /// Formatted text ignores TextType, so it is reset to plain text.
        /// </summary>
        public async Task Alert(FormattedString content, string acceptText)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (ShowPopUpAlert)
                {
                    return;
                }

                TextType = TextType.Text;
                FormattedPopUpContent = content;
                PopUpContent = null;

                await AlertIntern(acceptText);
            });
        }

        private async Task AlertIntern(string acceptText)
        {
            // A pop-up is already open, so this alert returns at once without showing or waiting.
            if (ShowPopUpAlert)
            {
                return;
            }

            _readyToClose = false;
            // A one-button alert has no decline, so the answer starts as accepted.
            _answer = true;

            PopUpLayout.PopupView.AppearanceMode = Syncfusion.XForms.PopupLayout.AppearanceMode.OneButton;
            PopUpLayout.PopupView.AcceptButtonText = acceptText;
            PopUpLayout.PopupView.ShowHeader = false;

            await WaitForConfirmation();
        }

        /// <summary>
        /// Resolves to true for the accept button and false for the decline button or CancelPopUp.
        /// </summary>
        public async Task<bool> Choice(string content, string acceptText, string declineText)
        {
            return await Device.InvokeOnMainThreadAsync(async () =>
            {
                _readyToClose = false;
                TextType = TextType.Text;

                PopUpLayout.PopupView.AppearanceMode = Syncfusion.XForms.PopupLayout.AppearanceMode.TwoButton;
                PopUpLayout.PopupView.AcceptButtonText = acceptText;
                PopUpLayout.PopupView.DeclineButtonText = declineText;
                PopUpLayout.PopupView.ShowHeader = false;
                PopUpContent = content;
                FormattedPopUpContent = null;

                await WaitForConfirmation();

                return _answer;
            });
        }

        /// <summary>
        /// Declines the open pop-up from code. Waiting one poll interval plus the animation (200 +
        /// 500 = 700 ms) lets the loop notice the answer and the pop-up finish closing.
        /// </summary>
        public async Task CancelPopUp()
        {
            ExecuteDeclinedPopup();

            ShowPopUpAlert = false;
            await Task.Delay(PollingTimeMs + AnimationDurationMs);
        }

        /// <summary>
        /// Same as CancelPopUp, but records an accepted answer.
        /// </summary>
        public async Task ConfirmPopUp()
        {
            ExecuteAcceptedPopup();

            ShowPopUpAlert = false;
            await Task.Delay(PollingTimeMs + AnimationDurationMs);
        }

        /// <summary>
        /// Shows the pop-up, then polls every PollingTimeMs until an accept or decline command
        /// clears _canShowPopUp. The extra AnimationDurationMs wait lets the close animation finish
        /// before the caller continues.
        /// </summary>
        private async Task WaitForConfirmation()
        {
            ShowPopUpAlert = true;
            _canShowPopUp = true;

            while (_canShowPopUp)
            {
                await Task.Delay(PollingTimeMs);
            }

            await Task.Delay(AnimationDurationMs);
        }

        /// <summary>
        /// Runs on the main thread, the same thread as the polling loop, so _answer is set before
        /// _canShowPopUp ends the loop.
        /// </summary>
        private async void ExecuteAcceptedPopup()
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                _answer = true;
                _canShowPopUp = false;
            });
        }

        private async void ExecuteDeclinedPopup()
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                _answer = false;
                _canShowPopUp = false;
            });
        }

        private void OnClosingPopUp(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// If the pop-up closes while no answer has been given yet, it is reopened. Only the accept
        /// and decline commands can end the wait.
        /// </summary>
        private void OnClosedPopUp(object sender, EventArgs e)
        {
            if (_canShowPopUp)
            {
                ShowPopUpAlert = true;
            }
        }

        /// <summary>
        /// Uses the platform action sheet on the main page, not the pop-up layout. It resolves to
        /// the chosen item text.
        /// </summary>
        public async Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] items)
        {
            return await Application.Current.MainPage.DisplayActionSheet(title, cancel, destruction, items);
        }
    }
}
