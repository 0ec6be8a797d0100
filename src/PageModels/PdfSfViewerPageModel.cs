/*
 * Shows a PDF read from a local file path and lets the user share that file as an attachment. Init
 * must run first: it takes a string-keyed dictionary, opens the file named by its "Url" entry as
 * the stream for the viewer, and fills the title and email fields, using defaults where keys are
 * absent. The send command later passes the same stored path, with the subject and attachment
 * filename, to the share helper. If the path is missing, Init logs an error and returns, so no
 * stream, title or email fields are set.
 */
using BralaVik.Helpers;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace BralaVik.PageModels
{
    public class PdfSfViewerPageModel : BasePageModel
    {
        private ICommand sendStatementThroughMailCommand;
        public ICommand SendStatementThroughMailCommand
        {
            get => sendStatementThroughMailCommand;
            protected set
            {
                // Returning early on an equal value keeps PropertyChanged from firing when nothing
                // changed; the other setters follow the same pattern.
                if (Equals(sendStatementThroughMailCommand, value))
                {
                    return;
                }
                sendStatementThroughMailCommand = value;
                OnPropertyChanged(nameof(SendStatementThroughMailCommand));
            }
        }
        private Stream pdfStream;
        public Stream PdfStream
        {
            get => pdfStream;
            set
            {
                if (Equals(pdfStream, value))
                {
                    return;
                }
                pdfStream = value;
                OnPropertyChanged(nameof(PdfStream));
            }
        }

        /// <summary>
        /// Set only in Init and read again when sharing, so the file shown and the file sent are
        /// always the same path.
        /// </summary>
        private string DocumentPath;
        private string email_Subject;
        public string Email_Subject
        {
            get => email_Subject;
            set
            {
                if (string.Equals(email_Subject, value, StringComparison.Ordinal))
                {
                    return;
                }
                email_Subject = value;
                OnPropertyChanged(nameof(Email_Subject));
            }
        }
        private string email_Body;
        public string Email_Body
        {
            get => email_Body;
            set
            {
                if (string.Equals(email_Body, value, StringComparison.Ordinal))
                {
                    return;
                }
                email_Body = value;
                OnPropertyChanged(nameof(Email_Body));
            }
        }
        private string email_Filename;
        public string Email_Filename
        {
            get => email_Filename;
            set
            {
                if (string.Equals(email_Filename, value, StringComparison.Ordinal))
                {
                    return;
                }
                email_Filename = value;
                OnPropertyChanged(nameof(Email_Filename));
            }
        }

        public PdfSfViewerPageModel() : base(NavPageNames.PDFViewer)
        {
            // The async lambda runs as fire-and-forget, so the command returns before sharing
            // finishes; IsBusy marks the wait instead.
            SendStatementThroughMailCommand = new Command(async () =>
            {
                await SendStatementThroughMail();
            });
        }

        public override void Init(object parameter)
        {
            var parameters = parameter as Dictionary<string, object>;
            // A "Url" value that is not a string becomes null here and takes the error path below,
            // just like a missing key.
            DocumentPath = parameters.ContainsKey("Url") ? parameters["Url"] as string : null;
            var title = parameters.ContainsKey("Title") ? parameters["Title"] as string : null;

            if(DocumentPath == null)
            {
                Logging.GetInstance().Log(Logging.Level.Error, "Wrong parameter", "parameter is not of type string");
                return;
            }

            // Opening the file read-only; a path that does not exist throws here, before the title
            // or email fields are set.
            PdfStream = System.IO.File.OpenRead(DocumentPath);
            Title = title ?? "PDF viewer";
            // The default text is used only when the key is absent; a present but non-string value
            // yields null instead.
            Email_Subject = parameters.ContainsKey("Email_Subject") ? parameters["Email_Subject"] as string : "Your statement from Northgate Utilities sent from your app";
            Email_Body = parameters.ContainsKey("Email_Body") ? parameters["Email_Body"] as string : "You have requested this document to be sent to you. Click on the attachment to view your statement";
            // This is the filename that the email attachment will be given
            Email_Filename = parameters.ContainsKey("Email_Filename") ? parameters["Email_Filename"] as string : DocumentPath;
        }

        /// <summary>
        /// IsBusy is set around the share call so the page can show progress, and a false result
        /// from the share helper produces an alert rather than an exception.
        /// </summary>
        private async Task SendStatementThroughMail()
        {
            IsBusy = true;
            var success = await Share.ShareAttachment(Email_Subject, DocumentPath, Email_Filename);
            if (!success)
            {
                await PopUpService.Alert("Error sending document.\n\nEither you have already sent the document or your mail app hasn't been set up yet", "Ok");
            }
            IsBusy = false;
        }
    }
}
