// Stands in for the platform's web view renderer: loads pages over HTTP, shows their text, submits their forms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Xamarin.Forms;
using BralaVik.Phone.Platform;

namespace BralaVik.Phone.Screen
{
    /// <summary>
    /// A field, button or link of a loaded page.
    /// </summary>
    public class WebControl
    {
        public string Kind { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public HtmlNode Node { get; set; }
        public HtmlNode Form { get; set; }
        public List<string> Options { get; set; }
        public bool Checked { get; set; }
    }

    /// <summary>
    /// What one web view has loaded.
    /// </summary>
    public class WebPageState
    {
        public string Url { get; set; }
        public string Html { get; set; }
        public HtmlDocument Document { get; set; }
        public string Text { get; set; }
        public List<WebControl> Controls { get; set; } = new List<WebControl>();
        public bool Loading { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Each web view gets its own cookie jar in this stub, so a login in one view is not seen
        /// by another, unlike Android, whose web views share one app-wide cookie store.
        /// </summary>
        public CookieContainer Cookies { get; } = new CookieContainer();
        public List<string> History { get; } = new List<string>();
        public object LoadedSource { get; set; }
    }

    /// <summary>
    /// Loads what each web view is given (Source, or a hybrid view's Uri/Html), raising Navigating
    /// (which can cancel) for the page and each redirect and Navigated once it has loaded, as a
    /// browser does. Scripts do not run; a script asking for the page's HTML gets it.
    /// </summary>
    public class PhoneBrowser
    {
        public const string OpenPdfFromWebViewMessage = "OpenPdfFromWebViewMessage";

        private readonly MainLoop _loop;
        private readonly ConditionalWeakTable<WebView, WebPageState> _states = new ConditionalWeakTable<WebView, WebPageState>();

        public PhoneBrowser(MainLoop loop)
        {
            _loop = loop;
        }

        public WebPageState State(WebView webView)
        {
            Attach(webView);
            _states.TryGetValue(webView, out var state);
            return state;
        }

        /// <summary>
        /// Starts showing a web view (once): it loads its source now and whenever that changes.
        /// </summary>
        public void Attach(WebView webView)
        {
            if (_states.TryGetValue(webView, out _))
            {
                return;
            }
            var state = new WebPageState();
            _states.Add(webView, state);

            IWebViewController controller = webView;
            controller.EvaluateJavaScriptRequested += script => Task.FromResult(Evaluate(state, script));
            controller.EvalRequested += (s, e) => Console.Error.WriteLine($"[web] script not run ({e.Script?.Length ?? 0} characters)");
            controller.GoBackRequested += (s, e) => GoBack(webView, state);
            controller.ReloadRequested += (s, e) =>
            {
                if (state.Url != null)
                {
                    Navigate(webView, state, state.Url, HttpMethod.Get, null, WebNavigationEvent.Refresh);
                }
            };

            // A hybrid web view runs its scripts through a function the renderer gives it.
            var evaluateField = webView.GetType().GetField("EvaluateJavascriptFunction");
            if (evaluateField != null && evaluateField.FieldType == typeof(Func<string, Task<string>>))
            {
                evaluateField.SetValue(webView, (Func<string, Task<string>>)(script => Task.FromResult(Evaluate(state, script))));
            }

            webView.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName || e.PropertyName == "Uri" || e.PropertyName == "Html")
                {
                    _loop.Post(() => LoadSource(webView, state));
                }
            };
            _loop.Post(() => LoadSource(webView, state));
        }

        private static string Evaluate(WebPageState state, string script)
        {
            // Any script whose text contains outerHTML gets the whole stored page, whatever
            // element it names, and any other script gets null, unlike a real web view, which runs
            // the script and returns that script's own result.
            if (script != null && script.Contains("outerHTML") && state.Html != null)
            {
                // Android hands back the result as JSON.
                return JsonSerializer.Serialize(state.Html);
            }
            return "null";
        }

        private void LoadSource(WebView webView, WebPageState state)
        {
            object source = webView.Source;
            string url = null;
            string html = null;
            string baseUrl = null;
            switch (webView.Source)
            {
                case UrlWebViewSource urlSource:
                    url = urlSource.Url;
                    source = url;
                    break;
                case HtmlWebViewSource htmlSource:
                    html = htmlSource.Html;
                    baseUrl = htmlSource.BaseUrl;
                    source = html;
                    break;
            }
            if (url == null && html == null)
            {
                url = webView.GetType().GetProperty("Uri")?.GetValue(webView) as string;
                html = webView.GetType().GetProperty("Html")?.GetValue(webView) as string;
                source = (object)url ?? html;
            }
            if (source == null || Equals(source, state.LoadedSource))
            {
                return;
            }
            state.LoadedSource = source;
            if (!string.IsNullOrEmpty(url))
            {
                Navigate(webView, state, url, HttpMethod.Get, null, WebNavigationEvent.NewPage);
            }
            else if (!string.IsNullOrEmpty(html))
            {
                var pageUrl = string.IsNullOrEmpty(baseUrl) ? "about:blank" : baseUrl;
                Show(webView, state, pageUrl, html);
                Navigated(webView, state, pageUrl, WebNavigationEvent.NewPage, WebNavigationResult.Success);
            }
        }

        /// <summary>
        /// Opens a link or submits a form (a control of the loaded page).
        /// </summary>
        public void Activate(WebView webView, WebControl control)
        {
            var state = State(webView);
            if (control.Kind == "link")
            {
                var target = Resolve(state.Url, control.Value);
                if (target != null)
                {
                    Navigate(webView, state, target, HttpMethod.Get, null, WebNavigationEvent.NewPage);
                }
            }
            else if (control.Kind == "checkbox")
            {
                control.Checked = !control.Checked;
            }
            else if (control.Kind == "submit")
            {
                Submit(webView, control.Form, control);
            }
        }

        /// <summary>
        /// Submits a form of the loaded page (the first one when none is given).
        /// </summary>
        public bool Submit(WebView webView, HtmlNode form = null, WebControl button = null)
        {
            var state = State(webView);
            form = form ?? state.Controls.Select(c => c.Form).FirstOrDefault(f => f != null);
            if (form == null)
            {
                return false;
            }
            var fields = new List<KeyValuePair<string, string>>();
            // Disabled controls are sent too, unlike a browser, which leaves disabled fields out
            // of a submitted form.
            foreach (var control in state.Controls.Where(c => c.Form == form && !string.IsNullOrEmpty(c.Name)))
            {
                switch (control.Kind)
                {
                    case "submit":
                        if (control == button)
                        {
                            fields.Add(new KeyValuePair<string, string>(control.Name, control.Value ?? ""));
                        }
                        break;
                    case "checkbox":
                        if (control.Checked)
                        {
                            fields.Add(new KeyValuePair<string, string>(control.Name, control.Value ?? "on"));
                        }
                        break;
                    default:
                        fields.Add(new KeyValuePair<string, string>(control.Name, control.Value ?? ""));
                        break;
                }
            }
            var action = Resolve(state.Url, form.GetAttributeValue("action", "")) ?? state.Url;
            var method = form.GetAttributeValue("method", "get").Trim().ToLowerInvariant();
            var body = string.Join("&", fields.Select(f => WebUtility.UrlEncode(f.Key) + "=" + WebUtility.UrlEncode(f.Value)));
            if (method == "post")
            {
                Navigate(webView, state, action, HttpMethod.Post, body, WebNavigationEvent.NewPage);
            }
            else
            {
                var builder = new UriBuilder(action) { Query = body };
                Navigate(webView, state, builder.Uri.ToString(), HttpMethod.Get, null, WebNavigationEvent.NewPage);
            }
            return true;
        }

        private void GoBack(WebView webView, WebPageState state)
        {
            if (state.History.Count == 0)
            {
                return;
            }
            var previous = state.History[state.History.Count - 1];
            state.History.RemoveAt(state.History.Count - 1);
            Navigate(webView, state, previous, HttpMethod.Get, null, WebNavigationEvent.Back, keepHistory: true);
        }

        /// <summary>
        /// Loads a URL: Navigating first (a handler may cancel), then the request, following
        /// redirects with a Navigating for each, then Navigated.
        /// </summary>
        public void Navigate(WebView webView, WebPageState state, string url, HttpMethod method, string body, WebNavigationEvent navigationEvent, bool keepHistory = false, int redirects = 0)
        {
            var args = new WebNavigatingEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)webView).SendNavigating(args);
            if (args.Cancel)
            {
                return;
            }
            if (!keepHistory && state.Url != null && redirects == 0)
            {
                state.History.Add(state.Url);
            }
            state.Loading = true;
            state.Error = null;
            Task.Run(async () =>
            {
                try
                {
                    var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = state.Cookies, UseCookies = true };
                    using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(60) })
                    {
                        var request = new HttpRequestMessage(method, url);
                        // Every request carries this one fixed user-agent string, unlike a real
                        // Android web view, which sends one built from the device and its browser
                        // engine.
                        request.Headers.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Linux; Android 13) Mobile");
                        if (body != null)
                        {
                            request.Content = new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded");
                        }
                        var response = await client.SendAsync(request).ConfigureAwait(false);
                        var code = (int)response.StatusCode;
                        var location = response.Headers.TryGetValues("Location", out var locations) ? locations.FirstOrDefault() : null;
                        if (code >= 300 && code < 400 && location != null && redirects < 10)
                        {
                            var target = Resolve(url, location) ?? url;
                            var keepPost = code == 307 || code == 308;
                            _loop.Post(() => Navigate(webView, state, target, keepPost ? method : HttpMethod.Get, keepPost ? body : null,
                                navigationEvent, keepHistory: true, redirects: redirects + 1));
                            return;
                        }
                        var mediaType = response.Content.Headers.ContentType?.MediaType ?? "";
                        if (mediaType == "application/pdf" || new Uri(url).AbsolutePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                        {
                            _loop.Post(() =>
                            {
                                state.Loading = false;
                                Console.WriteLine($"[phone] web page opens a PDF: {url}");
                                MessagingCenter.Send<object, string>(webView, OpenPdfFromWebViewMessage, url);
                            });
                            return;
                        }
                        var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var result = response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                        _loop.Post(() =>
                        {
                            Show(webView, state, url, text);
                            if (!response.IsSuccessStatusCode)
                            {
                                state.Error = $"HTTP {code}";
                            }
                            Navigated(webView, state, url, navigationEvent, result);
                        });
                    }
                }
                catch (Exception e)
                {
                    _loop.Post(() =>
                    {
                        state.Loading = false;
                        state.Url = url;
                        state.Error = e.GetBaseException().Message;
                        state.Html = null;
                        state.Text = null;
                        state.Controls.Clear();
                        Navigated(webView, state, url, navigationEvent, WebNavigationResult.Failure);
                    });
                }
            });
        }

        private static void Navigated(WebView webView, WebPageState state, string url, WebNavigationEvent navigationEvent, WebNavigationResult result)
        {
            ((IWebViewController)webView).CanGoBack = state.History.Count > 0;
            ((IWebViewController)webView).SendNavigated(new WebNavigatedEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url, result));
            // A hybrid web view hears that its page can take scripts.
            webView.GetType().GetMethod("OnJavascriptReady", Type.EmptyTypes)?.Invoke(webView, null);
        }

        private static void Show(WebView webView, WebPageState state, string url, string html)
        {
            state.Loading = false;
            state.Url = url;
            state.Html = html;
            var document = new HtmlDocument();
            document.LoadHtml(html ?? "");
            state.Document = document;
            state.Text = TextOf(document.DocumentNode);
            state.Controls = ControlsOf(document);
        }

        private static string Resolve(string baseUrl, string href)
        {
            if (string.IsNullOrWhiteSpace(href) || href.StartsWith("#") || href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            href = WebUtility.HtmlDecode(href.Trim());
            if (!href.StartsWith("/") && Uri.TryCreate(href, UriKind.Absolute, out var absolute))
            {
                return absolute.ToString();
            }
            if (baseUrl != null && Uri.TryCreate(baseUrl, UriKind.Absolute, out var b) && Uri.TryCreate(b, href, out var joined))
            {
                return joined.ToString();
            }
            return null;
        }

        private static readonly HashSet<string> Hidden = new HashSet<string> { "script", "style", "head", "noscript", "template", "#comment" };
        private static readonly HashSet<string> Blocks = new HashSet<string>
        {
            "p", "div", "br", "li", "ul", "ol", "tr", "table", "h1", "h2", "h3", "h4", "h5", "h6", "form", "section",
            "article", "header", "footer", "nav", "label", "fieldset", "dl", "dt", "dd", "hr", "pre", "blockquote", "main", "aside",
        };

        /// <summary>
        /// The page's visible text, a line per block.
        /// </summary>
        public static string TextOf(HtmlNode root)
        {
            var text = new StringBuilder();
            void Walk(HtmlNode node)
            {
                if (Hidden.Contains(node.Name))
                {
                    return;
                }
                if (node.NodeType == HtmlNodeType.Text)
                {
                    text.Append(WebUtility.HtmlDecode(node.InnerText));
                    return;
                }
                var block = Blocks.Contains(node.Name);
                if (block)
                {
                    text.Append('\n');
                }
                foreach (var child in node.ChildNodes)
                {
                    Walk(child);
                }
                if (block)
                {
                    text.Append('\n');
                }
                else if (node.Name == "td" || node.Name == "th")
                {
                    text.Append("  ");
                }
            }
            Walk(root);
            var lines = text.ToString().Split('\n')
                .Select(l => string.Join(" ", l.Split(new[] { ' ', '\t', '\r', '\u00a0' }, StringSplitOptions.RemoveEmptyEntries)))
                .Where(l => l.Length > 0);
            return string.Join("\n", lines);
        }

        private static List<WebControl> ControlsOf(HtmlDocument document)
        {
            var controls = new List<WebControl>();
            var labels = document.DocumentNode.Descendants("label")
                .Where(l => l.GetAttributeValue("for", null) != null)
                .GroupBy(l => l.GetAttributeValue("for", null))
                .ToDictionary(g => g.Key, g => TextOf(g.First()).Replace('\n', ' '));

            foreach (var node in document.DocumentNode.Descendants().Where(n => n.Name == "input" || n.Name == "select" || n.Name == "textarea" || n.Name == "button" || n.Name == "a"))
            {
                var form = node.Ancestors("form").FirstOrDefault();
                var name = node.GetAttributeValue("name", null);
                var id = node.GetAttributeValue("id", null);
                var label = id != null && labels.TryGetValue(id, out var l) ? l : node.GetAttributeValue("placeholder", null) ?? name;
                switch (node.Name)
                {
                    case "a":
                        var href = node.GetAttributeValue("href", null);
                        if (!string.IsNullOrEmpty(href) && !href.StartsWith("#") && !href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                        {
                            controls.Add(new WebControl { Kind = "link", Label = TextOf(node).Replace('\n', ' '), Value = href, Node = node });
                        }
                        break;
                    case "select":
                        var options = node.Descendants("option").ToList();
                        var selected = options.FirstOrDefault(o => o.Attributes["selected"] != null) ?? options.FirstOrDefault();
                        controls.Add(new WebControl
                        {
                            Kind = "select", Label = label, Name = name, Form = form, Node = node,
                            Options = options.Select(o => o.GetAttributeValue("value", WebUtility.HtmlDecode(o.InnerText.Trim()))).ToList(),
                            Value = selected?.GetAttributeValue("value", WebUtility.HtmlDecode(selected.InnerText.Trim())),
                        });
                        break;
                    case "textarea":
                        controls.Add(new WebControl { Kind = "text", Label = label, Name = name, Form = form, Node = node, Value = WebUtility.HtmlDecode(node.InnerText) });
                        break;
                    case "button":
                        var buttonType = node.GetAttributeValue("type", "submit").ToLowerInvariant();
                        if (buttonType == "submit" && form != null)
                        {
                            controls.Add(new WebControl { Kind = "submit", Label = TextOf(node).Replace('\n', ' '), Name = name, Value = node.GetAttributeValue("value", ""), Form = form, Node = node });
                        }
                        break;
                    default:
                        var type = node.GetAttributeValue("type", "text").ToLowerInvariant();
                        var value = WebUtility.HtmlDecode(node.GetAttributeValue("value", ""));
                        switch (type)
                        {
                            case "hidden":
                                controls.Add(new WebControl { Kind = "hidden", Name = name, Value = value, Form = form, Node = node });
                                break;
                            case "submit":
                            case "image":
                                if (form != null)
                                {
                                    controls.Add(new WebControl { Kind = "submit", Label = value.Length > 0 ? value : "Submit", Name = name, Value = value, Form = form, Node = node });
                                }
                                break;
                            case "checkbox":
                            case "radio":
                                // Radio buttons become independent checkboxes here, so several in
                                // one group can be checked and all of them are submitted, unlike a
                                // browser, where checking one unchecks the rest of its group.
                                controls.Add(new WebControl { Kind = "checkbox", Label = label, Name = name, Value = node.GetAttributeValue("value", "on"), Checked = node.Attributes["checked"] != null, Form = form, Node = node });
                                break;
                            case "button":
                            case "reset":
                            // File inputs are left out, so a page cannot upload a file here,
                            // unlike a browser, which offers a file picker for them.
                            case "file":
                                break;
                            default:
                                controls.Add(new WebControl { Kind = type == "password" ? "password" : "text", Label = label, Name = name, Value = value, Form = form, Node = node });
                                break;
                        }
                        break;
                }
            }
            return controls;
        }
    }
}
