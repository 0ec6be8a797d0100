/*
 * Runs a payment form inside a WebView and reacts to its navigation events to decide when to pay,
 * when to show an error and when to hide the busy indicator. For each URL, OnNavigating runs
 * first: it cancels result and error URLs, calling PayNow on the page model for a result or
 * alerting and popping the page for an error. OnNavigated then captures the loaded HTML. The first
 * load only stores that HTML, while later loads are parsed for validation errors or a restart
 * message. Both handlers read the page model from BindingContext, so it must be set before
 * navigation starts.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using BralaVik.PageModels;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;

namespace BralaVik.Pages
{
    public partial class PayPowerCardPage : BasePage
    {
        /// <summary>
        /// Stays null until the first load finishes; once it is non-empty, later navigations show
        /// the busy indicator and their HTML is parsed.
        /// </summary>
        private string _htmlContent;
        private bool _paymentCompleted;
        private readonly INavigationService _navigationService;
        private readonly IPopUpService _popUpService;
        
        public PayPowerCardPage()
        {
            _navigationService = DependencyInjectionManager.Resolve<INavigationService>();
            _popUpService = DependencyInjectionManager.Resolve<IPopUpService>();

            InitializeComponent();
        }

        async void OnNavigated(object sender, WebNavigatedEventArgs args)
        {
            // A result URL calls PayNow and returns early, so the IsBusy reset at the end is
            // skipped.
            if (args.Url.ToLower().Contains("postpaid/userresult"))
            {
                await (BindingContext as PayPowerCardPageModel).PayNow();
                return;
            }
            else
            {
                if (!string.IsNullOrEmpty(_htmlContent))
                {
                    bool foundError = false;

                    _htmlContent = await PaymentWebView.EvaluateJavaScriptAsync("document.documentElement.outerHTML;");
                    // Turns escape sequences in the script result back into characters before the
                    // HTML is parsed.
                    _htmlContent = Regex.Unescape(_htmlContent);

                    var doc = new HtmlDocument();
                    doc.LoadHtml(_htmlContent);

                    if (_htmlContent.ToLower().Contains("please restart"))
                    {
                        await _popUpService.Alert("Something went wrong.\n\nPlease try again", "Ok");
                        await _navigationService.PopAsync();
                    }
                    else
                    {
                        // This is a lazy query over spans that carry field-validation-error and
                        // have text, and the loop below evaluates it.
                        var errorsCollection = doc.DocumentNode.Descendants("span").Where(d => d.OuterHtml.Contains("field-validation-error") && !string.IsNullOrEmpty(d.InnerText));

                        if (errorsCollection != null)
                        {
                            foreach (var error in errorsCollection)
                            {
                                if (!string.IsNullOrEmpty(error.InnerText))
                                {
                                    foundError = true;
                                    break;
                                }
                            }

                            // The payment counts as complete only when no such span has text.
                            _paymentCompleted = !foundError;
                        }
                        else
                        {
                            (BindingContext as PayPowerCardPageModel).IsBusy = false;
                        }
                    }
                }
                else
                {
                    _htmlContent = await PaymentWebView.EvaluateJavaScriptAsync("document.documentElement.outerHTML;");
                }
            }

            (BindingContext as PayPowerCardPageModel).IsBusy = false;
        }

        async void OnNavigating(object sender, WebNavigatingEventArgs args)
        {
            // The indicator is not shown for the first load, only for later ones.
            if (!string.IsNullOrEmpty(_htmlContent))
            {
                (BindingContext as PayPowerCardPageModel).IsBusy = true;
            }

            if (args.Url.ToLower().Contains("postpaid/userresult"))
            {
                // Cancelling stops the WebView from loading the result page, and PayNow finishes
                // the payment instead.
                args.Cancel = true;
                await (BindingContext as PayPowerCardPageModel).PayNow();
            }
            else if (args.Url.ToLower().Contains("error"))
            {
                // Any URL containing "error" is cancelled, the indicator is cleared, and the user
                // is alerted before leaving the page.
                args.Cancel = true;

                (BindingContext as PayPowerCardPageModel).IsBusy = false;

                await _popUpService.Alert("Something went wrong.\n\nPlease try again", "Ok");
                await _navigationService.PopAsync();
            }
        }
    }
}
