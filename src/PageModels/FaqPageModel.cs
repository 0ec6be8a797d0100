/*
 * Builds an HTML page of FAQ questions and answers for a web view, and rebuilds it whenever the
 * list, the search text or the server data changes. LoadData reads the list from the repository on
 * a worker task and then produces the HtmlWebViewSource through CreateWebviewContent. Setting
 * SearchText and changing the collection's contents both regenerate the page. A broadcast from
 * GeneralInfoDataSyncService reruns LoadData on the main thread, which replaces the collection.
 * Links tapped inside the page go through NavigateToLinkCommand, which opens "http" addresses on
 * an internal web page instead of in the web view.
 */
namespace BralaVik.PageModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using BralaVik.Data.Models;
    using BralaVik.Pages;
    using BralaVik.RestClient.HostApiData;
    using BralaVik.Services;

    using Xamarin.Forms;

    /// <summary>
    ///     Model for the faqs page
    /// </summary>
    public class FaqPageModel : BasePageModel
    {
        private ObservableCollection<Faq> faqs;
        private HtmlWebViewSource webviewSource;
        private ICommand navigateCommand;
        private string _searchText;

        /// <summary>
        /// Initializes a new instance of the <see cref="FaqPageModel"/> class.
        /// </summary>
        public FaqPageModel()
            : base(NavPageNames.FAQs)
        {
            this.Title = "FAQs";

            // Wraps the async handler in an Action so a Command<WebNavigatingEventArgs> can run
            // it. The command returns as soon as the handler first awaits, so setting args.Cancel
            // must happen before that await, as it does in OnNavigateToLink.
            this.NavigateToLinkCommand = new Xamarin.Forms.Command<WebNavigatingEventArgs>(
                new Action<WebNavigatingEventArgs>(async (args) =>
                {
                    await this.OnNavigateToLink(args);
                }));
        }

        /// <summary>
        ///     Received a server broadcast
        /// </summary>
        /// <param name="sender">The sender instance</param>
        /// <param name="messageParameter">Parameters received</param>
        protected override void GotNewData(ServerDataSyncService sender, ServerDataSyncService.ServerMessageParameter messageParameter)
        {
            // Only broadcasts from the general info sync service reload this page; broadcasts from
            // other sync services are ignored.
            if (sender is GeneralInfoDataSyncService)
            {
                // LoadData ends by setting bound properties, so it runs on the main thread. The
                // returned task is not awaited, so GotNewData returns before the reload finishes.
                Device.InvokeOnMainThreadAsync(() => this.LoadData());
            }
        }

        /// <summary>
        ///     Initial data loading
        ///     NOTE: This is called from a background thread
        /// </summary>
        public override async System.Threading.Tasks.Task LoadData()
        {
            // The repository read runs on a thread-pool task. Because the Faqs assignment is
            // inside that task, its PropertyChanged is raised off the calling thread.
            await Task.Run(() =>
            {
                this.Faqs = new ObservableCollection<Faq>(DataRepositoryService.FaqRepository.GetList());
            });

            // First build from the newly loaded list. It runs before the change handler is
            // attached, so the build at the end repeats it once the handler is in place.
            this.WebviewSource = this.CreateWebviewContent();

            // listen for changes in the collection
            this.Faqs.CollectionChanged += (sender, e) =>
            {
                // Any add, remove or replace in the current collection regenerates the whole page.
                // Each LoadData call creates a new collection, so this handler watches only that
                // list.
                this.CollectionChanged();
            };

            // Must be last line of Webcontent
            this.WebviewSource = this.CreateWebviewContent();
        }

        /// <summary>
        /// CollectionChanged
        /// </summary>
        private void CollectionChanged()
        {
            // Rebuilds the full HTML rather than patching it, so the page always matches the
            // current list and search text together.
            this.WebviewSource = this.CreateWebviewContent();
        }

        /// <summary>
        ///     Gets or sets the faqs
        /// </summary>
        private ObservableCollection<Faq> Faqs { get => this.faqs;
            set
            {
                // Collections compare by reference, so assigning a new collection with the same
                // items still raises change notification.
                if (Equals(this.Faqs, value))
                {
                    return;
                }

                this.faqs = value;
                this.OnPropertyChanged(nameof(this.Faqs));
            }
        }

        /// <summary>
        /// Every rebuild creates a new HtmlWebViewSource instance, so the reference check never
        /// suppresses it and each rebuild notifies the view.
        /// </summary>
        public HtmlWebViewSource WebviewSource { get => this.webviewSource;
            set
            {
                if (Equals(this.webviewSource, value))
                {
                    return;
                }

                this.webviewSource = value;
                this.OnPropertyChanged(nameof(this.WebviewSource));
            }
        }

        public ICommand NavigateToLinkCommand { get => this.navigateCommand;
            set
                {
                    if (Equals(this.navigateCommand, value))
                    {
                        return;
                    }

                    this.navigateCommand = value;
                    this.OnPropertyChanged(nameof(this.NavigateToLinkCommand));
                }
            }

        /// <summary>
        /// Gets or sets the search text
        /// </summary>
        public string SearchText {
            get => this._searchText;
            set
            {
                // The comparison is ordinal while matching ignores case, so changing only the
                // letter case (for example "Bill" to "bill") still rebuilds the page with the same
                // result.
                if (value != this._searchText)
                {
                    this._searchText = value;
                    this.OnPropertyChanged(nameof(this.SearchText));
                    this.WebviewSource = this.CreateWebviewContent();
                }
            }
        }

        private async Task OnNavigateToLink(WebNavigatingEventArgs args)
        {
            // The test is case-sensitive and also matches "https". Such URLs are cancelled in the
            // web view and pushed onto an InternalWebsitePage titled "FAQs"; a URL starting with
            // "HTTP" or any other scheme stays in the web view.
            if (args.Url.StartsWith("http"))
            {
                args.Cancel = true; // We will handle the link internally
                await this.NavigationService.PushAsync<InternalWebsitePage>(new InternalWebsitePageModel.InitParameter()
                {
                    Url = args.Url,
                    Title = "FAQs"
                });
            }
            else
            {
                args.Cancel = false;
            }
        }

        /// <summary>
        /// Concatenates the document from a font stylesheet link, a styled span, and one h3, p and
        /// hr block for each FAQ that passes both the search filter and the login/topic filter.
        /// Question and answer text are inserted without encoding, so any markup they contain is
        /// rendered.
        /// </summary>
        private HtmlWebViewSource CreateWebviewContent()
        {
            HtmlWebViewSource source = new HtmlWebViewSource();
            source.Html = "<html><body>";

            // Used to select the google font Roboto
            source.Html += "<link href=\"https://fonts.googleapis.com/css?family=Roboto\" rel=\"stylesheet\">";
            source.Html += "<span style=\"font-family: 'Roboto', sans-serif; \">";

            // Show only general faqs when logged out, otherwise also those matching the contract type
            foreach (Faq faq in this.Faqs)
            {
                // Search the whole text
                if(string.IsNullOrEmpty(this.SearchText) || faq.Answer.ToLower().Contains(this.SearchText.ToLower()) || faq.Question.ToLower().Contains(this.SearchText.ToLower()))
                {
                    // An empty search keeps every FAQ; otherwise the lowercased text must occur in
                    // the answer or the question. Logged-out users then see only FAQs whose topic
                    // is exactly "all", in any letter case.
                    if (SessionInfo.UserInfo.IsLoggedOut)
                    {
                        if (faq.Topic.ToLower() == "all")
                        {
                            source.Html += "<h3>" + faq.Question + "</h3>";
                            source.Html += "<p>" + faq.Answer + "</p>";
                            source.Html += "<hr>";
                        }
                    }
                    else if ((SessionInfo.PrimaryPropertyInfo != null && faq.Topic.ToLower().Contains(SessionInfo.PrimaryPropertyInfo.ContractType.ToLower())) || faq.Topic.ToLower() == "all")
                    {
                        // Logged-in users see "all" topics plus any topic that contains the
                        // primary property's contract type, ignoring case; for example, contract
                        // type "Gas" matches topic "gas,electricity". When PrimaryPropertyInfo is
                        // null, only "all" topics qualify.
                        source.Html += "<h3>" + faq.Question + "</h3>";
                        source.Html += "<p>" + faq.Answer + "</p>";
                        source.Html += "<hr>";
                    }
                }
            }

            source.Html += "</span>";

            source.Html += "</body></html>";

            return source;
        }
    }
}
