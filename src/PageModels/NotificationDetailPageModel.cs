/*
 * Fills a notification detail screen from the Notification passed to Init, copying its text,
 * dates, icon and identification string into bindable properties. For a billing statement
 * notification that carries parameter JSON, Init parses the statement details, keeps them for
 * OpenPdfStatementCommand and sets HasPdf. The command asks the resolved PdfHelper to open that
 * statement with an email subject, body and file name. Two static helpers parse the same parameter
 * JSON into a statement id or a consumer number, and the notification history page model uses them
 * too.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using BralaVik.Helpers;
using BralaVik.Models;
using BralaVik.Pages;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BralaVik.PageModels
{
    /// <summary>
    /// Each property setter ignores an equal value and otherwise raises OnPropertyChanged, so
    /// setting the same notification values again causes no extra updates.
    /// </summary>
    public class NotificationDetailPageModel : BasePageModel
    {
        private string _notificationTitle;
        private string _body;
        private string _identificationString;
        private DateTime _receivedDT;
        private DateTime _createdDT;
        private string _typeIcon;
        private bool _hasPdf;
        private ICommand _openPdfStatementCommand;

        public string NotificationTitle
        {
            get => _notificationTitle;
            set
            {
                if (string.Equals(_notificationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _notificationTitle = value;
                OnPropertyChanged();
            }
        }

        public string Body
        {
            get => _body;
            set
            {
                if (string.Equals(_body, value, StringComparison.Ordinal))
                {
                    return;
                }

                _body = value;
                OnPropertyChanged();
            }
        }

        public string IdentificationString
        {
            get => _identificationString;
            set
            {
                if (string.Equals(_identificationString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _identificationString = value;
                OnPropertyChanged();
            }
        }

        public DateTime ReceivedDT
        {
            get => _receivedDT;
            set
            {
                if (DateTime.Equals(_receivedDT, value))
                {
                    return;
                }

                _receivedDT = value;
                OnPropertyChanged();
            }
        }

        public DateTime CreatedDT
        {
            get => _createdDT;
            set
            {
                if (DateTime.Equals(_createdDT, value))
                {
                    return;
                }

                _createdDT = value;
                OnPropertyChanged();
            }
        }

        public string TypeIcon
        {
            get => _typeIcon;
            set
            {
                if (string.Equals(_typeIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _typeIcon = value;
                OnPropertyChanged();
            }
        }

        public bool HasPdf
        {
            get => _hasPdf;
            set
            {
                if (_hasPdf == value)
                {
                    return;
                }

                _hasPdf = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenPdfStatementCommand
        {
            get => _openPdfStatementCommand;
            set
            {
                if (Equals(_openPdfStatementCommand, value))
                {
                    return;
                }

                _openPdfStatementCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only by Init, for billing statement notifications with parameter JSON;
        /// OpenPdfStatement reads its StatementId.
        /// </summary>
        private StatementNotificationDetails _statementDetails;


        public NotificationDetailPageModel() : base(NavPageNames.NotificationDetail)
        {
            Title = "Notification details";
            InitialiseCommands();
        }

        /// <summary>
        /// Called once from the constructor, so the command exists before the page binds to it.
        /// </summary>
        private void InitialiseCommands()
        {
            // The lambda runs as an async void action, so the Command returns before the PDF has
            // opened.
            OpenPdfStatementCommand = new Command(async () => await OpenPdfStatement());
        }

        /// <summary>
        /// Expects a Notification as the parameter; its fields are copied one by one, so the page
        /// shows the values held at navigation time.
        /// </summary>
        public override void Init(object parameter)
        {
            var selectedNotification = parameter as Notification;
            NotificationTitle = selectedNotification.Title;
            Body = selectedNotification.Body;
            ReceivedDT = selectedNotification.ReceivedDT;
            CreatedDT = selectedNotification.CreatedDT;
            TypeIcon = selectedNotification.Icon;
            // Starts false on every Init; only a successfully parsed statement turns it on.
            HasPdf = false;
            IdentificationString = selectedNotification.IdentificationString;

            // The type match is exact and case-sensitive; any other type, or a statement without
            // parameter JSON, leaves _statementDetails untouched.
            if (selectedNotification.Type == "BillingStatement" && !string.IsNullOrEmpty(selectedNotification.NotificationParameterJson))
            {
                _statementDetails =
                    JsonConvert.DeserializeObject<StatementNotificationDetails>(
                        selectedNotification.NotificationParameterJson);
                // The deserializer returns null for a JSON literal null; in that case the problem
                // is logged, a StatementId of 0 is stored and HasPdf stays false.
                if (_statementDetails != null)
                {
                    HasPdf = true;
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal, "Statement Id could not be found in notification", "");
                    _statementDetails = new StatementNotificationDetails() {StatementId = 0};
                }
            }

        }

        /// <summary>
        /// Returns 0 for null or empty input, or when parsing yields null; for example
        /// {"StatementId":42} returns 42. Malformed JSON makes the deserializer throw, and this
        /// method does not catch that.
        /// </summary>
        public static long GetStatementIdFromNotificationParameter(string notificationParameter)
        {
            long statementeId = 0;
            if (!string.IsNullOrEmpty(notificationParameter))
            {
                StatementNotificationDetails statementNotificationDetails =
                    JsonConvert.DeserializeObject<StatementNotificationDetails>(
                        notificationParameter);
                if (statementNotificationDetails != null)
                {
                    statementeId = statementNotificationDetails.StatementId;
                }
            }

            return statementeId;
        }
        /// <summary>
        /// Same pattern for the consumer number: empty input or a null parse gives an empty string,
        /// otherwise the parsed ConsumerNumber, which can itself be null if the JSON has none.
        /// </summary>
        public static string GetNMIFromNotificationParameter(string notificationParameter)
        {
            string NMI = string.Empty;
            if (!string.IsNullOrEmpty(notificationParameter))
            {
                NMINotificationDetails statementNotificationDetails =
                    JsonConvert.DeserializeObject<NMINotificationDetails>(
                        notificationParameter);
                if (statementNotificationDetails != null)
                {
                    NMI = statementNotificationDetails.ConsumerNumber;
                }
            }

            return NMI;
        }

        /// <summary>
        /// Passes null as the first argument and the statement id last; the email subject and body
        /// are looked up by help message key, and the attachment name ends with the id, so id 42
        /// gives a name ending in _42.pdf.
        /// </summary>
        private async Task OpenPdfStatement()
        {
            await DependencyInjectionManager.Resolve<PdfHelper>().OpenPdf(null,
                new Dictionary<string, object>
                {
                    {"Title", "Statement"},
                    {"Email_Subject", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Subject")},
                    {"Email_Body", ConfigInfo.LookupHelpMessage("Billing_Statement_Email_Body")},
                    {"Email_Filename", string.Format("Northwind_Energy_Statement_{0}.pdf", _statementDetails.StatementId)}
                }, _statementDetails.StatementId);
        }

    }
}
