/*
 * Backs a page that shows configured web content in a web view. A caller passes either a
 * configuration ID string or an InitParameter to Init, and OpenExternalUrl turns that ID into a
 * URL or an HTML body, a display name and optional injected script, then exposes them through
 * change-notifying properties the view binds to. URLs ending in "pdf" go to PdfHelper instead of
 * the web view. While the view is visible, the page model listens for connectivity changes to
 * reload the last requested ID, and for a messaging-center message that opens a PDF link raised
 * from the web view.
 */
namespace BralaVik.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BralaVik.Helpers;
    using BralaVik.Models;
    using BralaVik.RestClient.HostApiData;
    using BralaVik.Services;
    using Syncfusion.XForms.TabView;
    using Xamarin.Essentials;
    using Xamarin.Forms;


    /// <summary>
    ///     Model for the internal webview page
    /// </summary>
    public class InternalWebsitePageModel : BasePageModel
    {
        /// <summary>
        /// Backing fields for the bound properties; each setter below raises a change only when the
        /// value really changes.
        /// </summary>
        private string url;
        private string html;
        private string javascript;
        private bool scrollable;
        private bool internetAvailable;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalWebsitePageModel"/> class.
        /// </summary>
        public InternalWebsitePageModel()
            : base(NavPageNames.InternalWebsite)
        {
        }

        /// <summary>
        /// Also removes the connectivity handler, the same step ViewIsDisappearing performs.
        /// </summary>
        ~InternalWebsitePageModel()
        {
            Connectivity.ConnectivityChanged -= ConnectivityChanged;
        }

        /// <summary>
        /// Message name that the web view side sends through MessagingCenter, with the PDF URL as
        /// the string argument, to reach OpenPdfFromWebView.
        /// </summary>
        public const string OpenPdfFromWebViewMessage = "OpenPdfFromWebViewMessage";

        /// <summary>
        /// Resolves PdfHelper on each call and opens the URL with a fixed title and email subject,
        /// unlike the per-page names that OpenExternalUrl builds.
        /// </summary>
        private async Task OpenPdfFromWebView(string url)
        {
            PdfHelper pdfHelper = DependencyInjectionManager.Resolve<PdfHelper>();

            await pdfHelper.OpenPdf(url, new Dictionary<string, object>
            {
                { "Title", "Pdf document" },
                { "Email_Subject", "Pdf from Example Energy" },
            });
        }

        /// <summary>
        ///     Called when the page gets initialised with a set of parameters
        /// </summary>
        public async override void Init(object parameter)
        {
            // Clearing Url first means that if the same URL is opened again, the Url setter still
            // sees a different value and raises the change, so the web view reloads.
            this.Url = string.Empty;

            // See if getting a structure or just the URL ID
            if (parameter is InitParameter parameterData)
            {
                // InitParameter.Url holds a configuration ID, not a literal address; it is looked
                // up like any other ID.
                await this.OpenExternalUrl(parameterData.Url, parameterData.Title);
            }
            else
            {
                // A parameter that is neither an InitParameter nor a string becomes null here and
                // is looked up as a null ID.
                await this.OpenExternalUrl(parameter as string);
            }
        }

        /// <summary>
        /// Gets or sets the url of the webview
        /// </summary>
        public string Url
        {
            get => this.url;
            set
            {
                // Ordinal comparison, so a URL differing only in case counts as a change and is
                // reloaded.
                if (string.Equals(this.url, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.url = value;
                this.OnPropertyChanged(nameof(this.Url));
            }
        }

        /// <summary>
        /// Gets or sets the html of the webview
        /// </summary>
        public string Html
        {
            get => this.html;
            set
            {
                if (string.Equals(this.html, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.html = value;
                this.OnPropertyChanged(nameof(this.Html));
            }
        }

        /// <summary>
        /// Gets or sets the Javacript of the webview
        /// </summary>
        public string Javascript
        {
            get => this.javascript;
            set
            {
                if (string.Equals(this.javascript, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.javascript = value;
                this.OnPropertyChanged(nameof(this.Javascript));
            }
        }

        /// <summary>
        /// Gets or sets if the WebView is scrollable (if there's a page set)
        /// </summary>
        public bool Scrollable
        {
            get => this.scrollable;
            set
            {
                // Setting the same value again raises no change, so repeated loads leave the
                // binding untouched.
                if (this.scrollable == value)
                {
                    return;
                }

                this.scrollable = value;
                this.OnPropertyChanged(nameof(this.Scrollable));
            }
        }

        /// <summary>
        /// Gets or sets if there's an internet connection available
        /// </summary>
        public bool InternetAvailable
        {
            get => this.internetAvailable;
            set
            {
                // The view can bind to this to switch between the web content and a no-connection
                // state; it is set on every OpenExternalUrl call.
                if (this.internetAvailable == value)
                {
                    return;
                }

                this.internetAvailable = value;
                this.OnPropertyChanged(nameof(this.InternetAvailable));
            }
        }

        /// <summary>
        ///     Open a specific external URL
        /// </summary>
        /// <param name="urlID">Url ID to get from the configuration</param>
        /// <param name="title">Title of the web page</param>
        public async Task OpenExternalUrl(string urlID, string title = "")
        {
            // Stored before the connectivity check so that, when there is no internet now,
            // ConnectivityChanged can retry the same ID and title later.
            this._requestedUrlID = urlID;
            this._requestedTitle = title;

            IJavascriptProvider scriptProvider = null;

            // Without internet, nothing is looked up or tracked; only InternetAvailable is
            // cleared.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                this.InternetAvailable = true;

                string niceName;
                string url = null;
                string htmlContents = null;

                // We can have either a Url that should be loaded, or some Html content
                url = ConfigInfo.GetUrl(urlID);

                // Chooses the display name and the script to inject for each known ID. Three IDs
                // also build HTML from configuration, filled with session values. For example,
                // "PaymentExtension" gives the name "Payment extension", HTML from
                // "MyAccount_RequestExtentionHTML" and script from "MyAccount_RequestExtentionJS".
                // Unknown IDs use the caller's title and inject no script.
                switch (urlID)
                {
                    case "PayNow":
                        niceName = "Pay now";
                        scriptProvider = new BamboraJavascriptProvider();
                        break;

                    case "MyAccountTermsAndConditions":
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_TermsAndConditionsJS");
                        niceName = "My Account T&Cs";
                        break;

                    case "TermsAndConditionsPdf":
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_TermsAndConditionsJS");
                        niceName = "Terms and conditions";
                        break;


                    case "MyAccountRegister":
                        niceName = "Register My Account";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_RegisterMyAccountJS");
                        break;

                    case "MyAccountLogin":
                        niceName = "Login My Account";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_LoginJS");
                        break;

                    case "Concessions":
                        niceName = "Concessions";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_ConcessionsJS");
                        break;

                    case "MyAccountPasswordRecovery":
                        niceName = "Password reset";
                        htmlContents = this.LoadAutoLoginHtml("MyAccount_PasswordResetHTML");
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_PasswordResetJS");
                        break;

                    case "PaymentExtension":
                        niceName = "Payment extension";
                        htmlContents = this.LoadAutoLoginHtml("MyAccount_RequestExtentionHTML");
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_RequestExtentionJS");
                        break;

                    case "DirectDebitPayments":
                        niceName = "Direct Debit information";
                        htmlContents = this.LoadAutoLoginHtml("MyAccount_DirectDebitHTML");
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_DirectDebitJS");
                        break;

                    case "ReportAFault":
                        niceName = "Faulty streetlights";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_ReportAFaultJS");
                        break;

                    case "MakeAClaim":
                        niceName = "Make a claim";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_MakeAClaimJS");
                        break;

                    case "FAQs":
                        niceName = "FAQs";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_FaultsOutagesJS");
                        break;

                    case "PrivacyPolicy":
                        niceName = "Privacy policy";
                        scriptProvider = new ConfigJavascriptProvider("MyAccount_FaultsOutagesJS");
                        break;

                    default:
                        // With the default empty title, an unknown ID later sets an empty page
                        // Title.
                        niceName = title;
                        break;
                }
                
                // Track as internal url

                DALTAVOTracker.UrlNavigate(urlID, niceName, url);

                // When neither a URL nor HTML was found, no page content, Title or Javascript is
                // changed, so the view keeps what it had.
                if (!string.IsNullOrEmpty(url) || !string.IsNullOrEmpty(htmlContents))
                {
                    // Only URLs are checked for the "pdf" suffix; HTML content always goes to the
                    // web view. The email filename is the fixed prefix, the display name and
                    // ".pdf", so "Make a claim" yields a name ending in "Make a claim.pdf".
                    if (!string.IsNullOrEmpty(url) && url.EndsWith("pdf"))
                    {
                        PdfHelper pdfHelper = DependencyInjectionManager.Resolve<PdfHelper>();

                        await pdfHelper.OpenPdf(url, new Dictionary<string, object>
                        {
                            { "Title", niceName },
                            { "Email_Subject", niceName },
                            { "Email_Body", niceName },
                            { "Email_Filename", "Example_Energy_" + (niceName) + ".pdf" }
                        });
                    }
                    else if (string.IsNullOrEmpty(url) && string.IsNullOrEmpty(htmlContents))
                    {
                        Logging.GetInstance().Log(Logging.Level.Error, "External link not found in configuration", "Url Config ID: " + urlID);
                        await PopUpService.Alert("Service not available right now.\n\nPlease try again later", "Ok");
                    }

                    else
                    {
                        // Title, scrolling and script are set before Url or Html, so when the
                        // content change fires, the script for this page is already in place.
                        this.Title = niceName;
                        this.Scrollable = true;
                        // Null when no provider was chosen in the switch, which clears any script
                        // from a previous page.
                        this.Javascript = scriptProvider?.GetJavascript();

                        // Marks the session as not anonymous whenever web content is shown.
                        SessionInfo.IsAnonymous = false;

                        // Must set the property instead of the private field since we need to flush the OnChange()
                        if (!string.IsNullOrEmpty(url))
                        {
                            // A configured URL wins over HTML when an ID yields both.
                            this.Url = url;
                        }
                        else
                        {
                            // Html can have the "test path"
                            string lookup = ConfigInfo.LookupHelpMessage(htmlContents) ?? htmlContents;
                            // The HTML text is itself tried as a help-message key. If the lookup
                            // returns null, the text is shown as is.
                            this.Html = lookup;
                        }
                    }
                }
            }
            else
            {
                this.InternetAvailable = false;
            }
        }

        /// <summary>
        /// Loads the HTML page and inserts the Auto login parameters
        /// </summary>
        /// <param name="id">Id of the HTML page to retrieve from the Config DB</param>
        private string LoadAutoLoginHtml(string id)
        {
            // Reads an HTML template from configuration by ID; a null or empty result is returned
            // unchanged and no session data is touched.
            string result = ConfigInfo.LookupHelpMessage(id);
            
            if (!string.IsNullOrEmpty(result))
            {
                // Each placeholder is replaced at every occurrence, and a template containing none
                // is returned as is. SessionInfo.UserInfo and SessionInfo.PrimaryAccount are read
                // here, so both must be set whenever the template exists.
                result = result.Replace("#UserName#", SessionInfo.UserInfo.UserLogin);
                result = result.Replace("#Password#", SessionInfo.UserInfo.Password);
                result = result.Replace("#AccountNumber#", SessionInfo.PrimaryAccount.AccountNumber);
            }
                
            return result;
        }

        /// <summary>
        /// Update after returning from no internet
        /// </summary>
        private async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NetworkAccess access = e.NetworkAccess;

            IEnumerable<ConnectionProfile> profiles = e.ConnectionProfiles;

            try
            {
                // Runs on every connectivity event, whether access was gained or lost; when it is
                // lost, the rerun only sets InternetAvailable to false.
                await this.OpenExternalUrl(_requestedUrlID, _requestedTitle);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the failure does not propagate out of
                // the event handler.
                Logging.GetInstance().Log(Logging.Level.Error, "Reopening web page failed", ex.Message);
            }
        }

        /// <summary>
        /// Last ID and title passed to OpenExternalUrl, reused by ConnectivityChanged.
        /// </summary>
        private string _requestedUrlID;
        private string _requestedTitle;

        public override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Subscribed here and removed in ViewIsDisappearing, so reloads on connectivity
            // changes happen only while the page is visible.
            Connectivity.ConnectivityChanged += ConnectivityChanged;

            // Any sender may publish this message; the string it carries is passed straight to
            // OpenPdfFromWebView as the PDF URL.
            MessagingCenter.Subscribe<object, string>(this, OpenPdfFromWebViewMessage, async (Object webview, string url) =>
            {
                await OpenPdfFromWebView(url);
            });
        }

        public override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            Connectivity.ConnectivityChanged -= ConnectivityChanged;

            // Unsubscribes with the same sender and argument types as the subscription, so the PDF
            // handler stops when the page is hidden.
            MessagingCenter.Unsubscribe<Object, string>(this, OpenPdfFromWebViewMessage);
        }

        /// <summary>
        /// Groups the settings that describe a web view page: an HTML name or URL, a title, whether
        /// it scrolls, and a script provider.
        /// </summary>
        public class WebViewParameter
        {
            public string HtmlName { get; set; }

            public string Url { get; set; }

            public string Title { get; set; }

            public bool Scrollable { get; set; }

            public IJavascriptProvider JavascriptProvider { get; set; }
        }

        /// <summary>
        /// Init input carrying a configuration ID in Url and the title to fall back on for IDs
        /// without a built-in display name.
        /// </summary>
        public class InitParameter
        {
            public string Url;
            public string Title;
        }
    }
}
