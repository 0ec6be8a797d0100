/*
 * Backs a modal popup that shows one notification and lets the user confirm it. Init fills the
 * subject, body, creation time and a two-part address; the address comes from an awaited location
 * lookup keyed by a value taken from the notification's parameter JSON. ConfirmCommand records the
 * acknowledgement in the notification repository and then closes the modal. Every bindable
 * property raises a change only when its value really changes, using a cached event args instance
 * from the nested Props class.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

using BralaVik.RestClient.HostApiData;
using BralaVik.Services;

using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class NotificationPopupPageModel : BasePageModel
    {
        // Data
        private string _subject;
        private string _body;
        private string _address1;
        private string _address2;
        private string _createDateTimeString;
        private ImageSource _backgroundImage;
        private ImageSource _lightBulbIcon;
        private ImageSource _logoIcon;
        private ICommand _confirmCommand;

        // Init parameter
        private Data.Models.Notification _notification;

        public String Subject
        {
            get => _subject;
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged, including
                // null to null, so bindings are not refreshed for nothing.
                if (string.Equals(_subject, value, StringComparison.Ordinal))
                {
                    return;
                }
                _subject = value;
                OnPropertyChanged(Props.Subject);
            }
        }

        public String Body
        {
            get => _body;
            set
            {
                if (string.Equals(_body, value, StringComparison.Ordinal))
                {
                    return;
                }
                _body = value;
                OnPropertyChanged(Props.Body);
            }
        }

        public String Address1
        {
            get => _address1;
            set
            {
                if (string.Equals(_address1, value, StringComparison.Ordinal))
                {
                    return;
                }
                _address1 = value;
                OnPropertyChanged(Props.Address1);
            }
        }

        public String Address2
        {
            get => _address2;
            set
            {
                if (string.Equals(_address2, value, StringComparison.Ordinal))
                {
                    return;
                }
                _address2 = value;
                OnPropertyChanged(Props.Address2);
            }
        }

        public String CreatedDateTime
        {
            get => _createDateTimeString;
            set
            {
                if (string.Equals(_createDateTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }
                _createDateTimeString = value;
                OnPropertyChanged(Props.CreatedDateTime);
            }
        }

        public ImageSource BackgroundImage
        {
            get => _backgroundImage;
            set
            {
                // The static object.Equals handles null on either side before calling the instance
                // Equals, so setting the same image, or null over null, raises no change.
                if (Equals(_backgroundImage, value))
                {
                    return;
                }
                _backgroundImage = value;
                OnPropertyChanged(Props.BackgroundImage);
            }
        }

        public ImageSource LightBulbIcon
        {
            get => _lightBulbIcon;
            set
            {
                if (Equals(_lightBulbIcon, value))
                {
                    return;
                }
                _lightBulbIcon = value;
                OnPropertyChanged(Props.LightBulbIcon);
            }
        }

        public ImageSource LogoIcon
        {
            get => _logoIcon;
            set
            {
                if (Equals(_logoIcon, value))
                {
                    return;
                }
                _logoIcon = value;
                OnPropertyChanged(Props.LogoIcon);
            }
        }

        public ICommand ConfirmCommand
        {
            get => _confirmCommand;
            set
            {
                if (Equals(_confirmCommand, value))
                {
                    return;
                }
                _confirmCommand = value;
                OnPropertyChanged(Props.ConfirmCommand);
            }
        }

        /// <summary>
        /// The confirm command and both icons are set up at construction, so they are bound before
        /// Init supplies any notification data.
        /// </summary>
        public NotificationPopupPageModel() : base(NavPageNames.NotificationPopUp)
        {
            ConfirmCommand = new Command(async () =>
            {
                // _notification is assigned only at the end of Init, after the location lookup has
                // been awaited. A confirm before that point skips both repository updates and
                // still closes the popup.
                if (_notification != null)
                {
                    // Both updates are keyed by the same NotificatioId and run before the modal is
                    // popped, so they are issued even though the popup is about to close.
                    DataRepositoryService.NotificationRepository
                                         .UpdateNotificationAcknowledgementTime(_notification.NotificatioId);
                    DataRepositoryService.NotificationRepository.UpdateAcknowledgementFromBackend(_notification.NotificatioId, false);
                }
                // The pop runs on every confirm, whether or not a notification was recorded.
                await NavigationService.PopModalAsync();
            });
            // These are embedded resource names, so each string must match the manifest name of an
            // image compiled into the assembly, or the image stays blank.
            LightBulbIcon = ImageSource.FromResource("BralaVik.Images.Notifications.lightbulb.png");
            LogoIcon = ImageSource.FromResource("BralaVik.Images.hp_logo.png");
        }

        /// <summary>
        /// The fields set before the await show at once. The address fields follow only when the
        /// location lookup completes, and the notification is stored last of all.
        /// </summary>
        public override async void Init(object parameter)
        {
            // The as cast yields null for any parameter that is not a Data.Models.Notification, so
            // callers must pass that type.
            var notification = parameter as Data.Models.Notification;

            // Assign
            BackgroundImage = SessionInfo.ScreenImage;
            // The subject, body and formatted creation time come straight from the notification
            // and need no lookup.
            Subject = notification.Title;
            Body = notification.Body;
            CreatedDateTime = Helpers.DateTimeUtil.ToString(notification.CreatedDateTime);

            // The value passed to the lookup is extracted from the notification's parameter JSON
            // by a static helper on NotificationDetailPageModel, so both pages derive it the same
            // way.
            var locationString = await SessionInfo.GetLocationByNMI(NotificationDetailPageModel.GetNMIFromNotificationParameter(notification.NotificationParameterJson));

            if (!string.IsNullOrEmpty(locationString))
            {
                // The location is split on commas. Everything before the last comma becomes line
                // one and the last piece becomes line two.
                var addr = locationString.Split(',');
                if (addr.Length > 1)
                {
                    Address1 = string.Empty;
                    // Each piece except the last is appended with its comma restored. For "A,B,C",
                    // Address1 becomes "A,B," and Address2 becomes "C"; spaces after commas are
                    // kept.
                    for (int i = 0; i < addr.Length - 1; i++)
                    {
                        Address1 = Address1 + addr[i] + ",";
                    }

                    Address2 = addr[addr.Length - 1];
                }
                else
                {
                    // With no comma there is a single piece, so the whole string goes on line one
                    // and line two is cleared.
                    Address1 = locationString;
                    Address2 = string.Empty;
                }
            }
            else
            {
                // A null or empty lookup result clears both lines, so no address from an earlier
                // value is left showing.
                Address2 = string.Empty;
                Address1 = string.Empty;
            }

            _notification = notification;
        }

        /// <summary>
        /// Each event args instance is created once and reused on every change. Its string must
        /// equal the name of the property it reports, or bindings to that property never update.
        /// </summary>
        public static class Props
        {
            public static readonly PropertyChangedEventArgs Subject = new PropertyChangedEventArgs( "Subject" );
            public static readonly PropertyChangedEventArgs Body = new PropertyChangedEventArgs( "Body" );
            public static readonly PropertyChangedEventArgs Address1 = new PropertyChangedEventArgs( "Address1" );
            public static readonly PropertyChangedEventArgs Address2 = new PropertyChangedEventArgs( "Address2" );
            public static readonly PropertyChangedEventArgs CreatedDateTime = new PropertyChangedEventArgs( "CreatedDateTime" );
            public static readonly PropertyChangedEventArgs BackgroundImage = new PropertyChangedEventArgs( "BackgroundImage" );
            public static readonly PropertyChangedEventArgs LightBulbIcon = new PropertyChangedEventArgs( "LightBulbIcon" );
            public static readonly PropertyChangedEventArgs LogoIcon = new PropertyChangedEventArgs( "LogoIcon" );
            public static readonly PropertyChangedEventArgs ConfirmCommand = new PropertyChangedEventArgs( "ConfirmCommand" );
        }
    }
}
