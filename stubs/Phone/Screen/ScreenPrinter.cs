// Stands in for the phone's display: the page in front, written out as text with its actionable views numbered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Xamarin.Forms;
using BralaVik.Phone.Platform;

namespace BralaVik.Phone.Screen
{
    /// <summary>
    /// One numbered thing on the screen that can be tapped or typed into.
    /// </summary>
    public class ScreenItem
    {
        public int Number { get; set; }
        public string Description { get; set; }
        public object Target { get; set; }
        public Action Tap { get; set; }
        public Action<string> Type { get; set; }
    }

    /// <summary>
    /// What one look at the screen shows.
    /// </summary>
    public class ScreenShot
    {
        public string Text { get; set; }
        public List<ScreenItem> Items { get; } = new List<ScreenItem>();
        public PhoneDialog Dialog { get; set; }
        public Page Page { get; set; }
        public WebView WebView { get; set; }
    }

    /// <summary>
    /// Writes out the page in front (a modal first): its title, then its visible views in order:
    /// labels, entries and editors with their text, buttons, switches, pickers, list items built
    /// from their templates, and what stand-in controls hold. Views that can be acted on get
    /// numbers. An open alert, action sheet or pop-up comes last, with numbered buttons.
    /// </summary>
    public class ScreenPrinter
    {
        private static readonly MethodInfo SendTappedMethod =
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        private static readonly FieldInfo IsFocusedKeyField =
            typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);

        private readonly Dialogs _dialogs;
        private readonly PhoneBrowser _browser;
        private readonly ConditionalWeakTable<object, Dictionary<object, View>> _built = new ConditionalWeakTable<object, Dictionary<object, View>>();
        private readonly ConditionalWeakTable<object, PhoneDialog> _popUpDialogs = new ConditionalWeakTable<object, PhoneDialog>();

        private StringBuilder _text;
        private ScreenShot _shot;

        /// <summary>
        /// Views that are not on a page but can show a pop-up over it (the app's pop-up service).
        /// </summary>
        public List<Element> Overlays { get; } = new List<Element>();

        public ScreenPrinter(Dialogs dialogs, PhoneBrowser browser)
        {
            _dialogs = dialogs;
            _browser = browser;
        }

        public ScreenShot Capture()
        {
            _text = new StringBuilder();
            _shot = new ScreenShot();
            var app = Application.Current;
            var chain = PageLifecycle.Chain(app);
            var front = chain.LastOrDefault();
            _shot.Page = front;
            if (front == null)
            {
                Line(0, "(no page)");
            }
            else
            {
                var modal = app.MainPage.Navigation.ModalStack.Count > 0;
                var navigationPage = chain.OfType<NavigationPage>().LastOrDefault();
                var title = front.Title;
                var header = "==== " + (string.IsNullOrEmpty(title) ? front.GetType().Name : title) + " ====";
                if (modal)
                {
                    header += " (modal)";
                }
                if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1 && NavigationPage.GetHasBackButton(front))
                {
                    header = "< back   " + header;
                }
                Line(0, header);
                // The navigation bar's own view (a title with buttons), when the page sets one.
                Walk(NavigationPage.GetTitleView(front), 1);

                foreach (var page in chain)
                {
                    if (page is MultiPage<Page> multiPage)
                    {
                        var tabs = new StringBuilder();
                        foreach (var child in multiPage.Children)
                        {
                            var tab = child;
                            var number = Add("tab " + tab.Title, tab, () => multiPage.CurrentPage = tab);
                            tabs.Append($"[{number}] {tab.Title}{(tab == multiPage.CurrentPage ? " *" : "")}   ");
                        }
                        Line(0, "tabs: " + tabs.ToString().TrimEnd());
                    }
                    if (page is FlyoutPage flyoutPage && !flyoutPage.IsPresented)
                    {
                        var number = Add("menu", flyoutPage, () => flyoutPage.IsPresented = true);
                        Line(0, $"[{number}] (menu)");
                    }
                }

                var toolbar = chain.SelectMany(p => p.ToolbarItems).Distinct().ToList();
                if (toolbar.Count > 0)
                {
                    var items = new StringBuilder();
                    foreach (var toolbarItem in toolbar)
                    {
                        var item = toolbarItem;
                        var number = Add("toolbar " + item.Text, item, () => ((IMenuItemController)item).Activate());
                        items.Append($"[{number}] {item.Text ?? item.IconImageSource?.ToString()}   ");
                    }
                    Line(0, "toolbar: " + items.ToString().TrimEnd());
                }

                if (front.IsBusy)
                {
                    Line(1, "(busy...)");
                }
                WalkPage(front, 1);
            }

            foreach (var overlay in Overlays)
            {
                FindPopUps(overlay, 0);
            }

            var dialog = _dialogs.Top;
            if (dialog != null)
            {
                _shot.Dialog = dialog;
                Line(0, $"---- {dialog.Kind}{(string.IsNullOrEmpty(dialog.Title) ? "" : ": " + dialog.Title)} ----");
                if (!string.IsNullOrEmpty(dialog.Message))
                {
                    foreach (var line in dialog.Message.Split('\n'))
                    {
                        Line(1, line.TrimEnd('\r'));
                    }
                }
                if (dialog.TakesText)
                {
                    Line(1, $"(type the answer{(string.IsNullOrEmpty(dialog.Placeholder) ? "" : ", " + dialog.Placeholder)}, or a button)");
                }
                Line(1, string.Join("   ", dialog.Buttons.Select((b, i) => $"({i + 1}) {b}")));
            }

            _shot.Text = _text.ToString();
            return _shot;
        }

        /// <summary>
        /// What one view shows, as text (nothing is numbered for commands).
        /// </summary>
        public string TextOf(Element element)
        {
            _text = new StringBuilder();
            _shot = new ScreenShot();
            Walk(element, 0);
            return _text.ToString();
        }

        private void Line(int depth, string text)
        {
            _text.Append(new string(' ', depth * 2)).Append(text).Append('\n');
        }

        private int Add(string description, object target, Action tap, Action<string> type = null)
        {
            var item = new ScreenItem { Number = _shot.Items.Count + 1, Description = description, Target = target, Tap = tap, Type = type };
            _shot.Items.Add(item);
            return item.Number;
        }

        private void WalkPage(Page page, int depth)
        {
            switch (page)
            {
                case ContentPage contentPage:
                    Walk(contentPage.Content, depth);
                    break;
                case TemplatedPage templatedPage:
                    WalkChildren(templatedPage, depth);
                    break;
            }
        }

        private void WalkChildren(Element element, int depth)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, depth);
            }
        }

        /// <summary>
        /// Writes one element and what it holds.
        /// </summary>
        public void Walk(Element element, int depth, bool skipGesture = false)
        {
            if (element == null)
            {
                return;
            }
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0 && !(visual is Page)))
            {
                return;
            }
            if (element is Page page)
            {
                WalkPage(page, depth);
                return;
            }

            // A view with a tap gesture is one numbered item; what it holds follows under it.
            if (element is View view && !(view is Button) && !skipGesture)
            {
                var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                var click = view.GestureRecognizers.OfType<ClickGestureRecognizer>().FirstOrDefault();
                if (tap != null || click != null)
                {
                    var summary = Summary(view);
                    var number = Add("tap " + summary, view, () =>
                    {
                        if (tap != null)
                        {
                            Tapped(tap, view);
                        }
                        else
                        {
                            click.SendClicked(view, ButtonsMask.Primary);
                        }
                    });
                    if (view is Label || view is Image)
                    {
                        Line(depth, $"[{number}] {LineOf(view)}");
                        return;
                    }
                    // What it holds: on the same line when that is a few words and nothing else
                    // in it can be acted on, else under it.
                    var savedText = _text;
                    var savedItems = _shot.Items.Count;
                    _text = new StringBuilder();
                    Walk(element, depth + 1, skipGesture: true);
                    var inner = _text.ToString();
                    _text = savedText;
                    var lines = inner.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToList();
                    if (_shot.Items.Count == savedItems && lines.Count <= 3 && lines.Sum(l => l.Length) <= 80)
                    {
                        Line(depth, $"[{number}] {(lines.Count > 0 ? string.Join(" ", lines) : "(tap)")}");
                    }
                    else
                    {
                        Line(depth, $"[{number}] ({(summary.Length > 0 ? summary : "tap")})");
                        _text.Append(inner);
                    }
                    return;
                }
            }

            switch (element)
            {
                case Label label:
                    WriteLabel(label, depth);
                    return;
                case Button button:
                {
                    var number = Add("button " + button.Text, button, () => ((IButtonController)button).SendClicked());
                    Line(depth, $"[{number}] [ {Clean(button.Text)?.Replace('\n', ' ')} ]{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                }
                case ImageButton imageButton:
                {
                    var number = Add("image button", imageButton, () => ((IButtonController)imageButton).SendClicked());
                    Line(depth, $"[{number}] [ image {Source(imageButton.Source)} ]");
                    return;
                }
                case Entry entry:
                {
                    var number = Add("entry " + entry.Placeholder, entry, null, text => TypeInto(entry, text, () => entry.SendCompleted()));
                    var value = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    Line(depth, $"[{number}] entry{Quoted(entry.Placeholder)}: {value}{(entry.IsEnabled && !entry.IsReadOnly ? "" : " (read-only)")}");
                    return;
                }
                case Editor editor:
                {
                    var number = Add("editor " + editor.Placeholder, editor, null, text => TypeInto(editor, text, () => editor.SendCompleted()));
                    Line(depth, $"[{number}] editor{Quoted(editor.Placeholder)}: {editor.Text}");
                    return;
                }
                case SearchBar searchBar:
                {
                    var number = Add("search " + searchBar.Placeholder, searchBar, () => ((ISearchBarController)searchBar).OnSearchButtonPressed(),
                        text => TypeInto(searchBar, text, () => ((ISearchBarController)searchBar).OnSearchButtonPressed()));
                    Line(depth, $"[{number}] search{Quoted(searchBar.Placeholder)}: {searchBar.Text}");
                    return;
                }
                case Switch toggle:
                {
                    var number = Add("switch", toggle, () => toggle.IsToggled = !toggle.IsToggled, text => toggle.IsToggled = IsOn(text));
                    Line(depth, $"[{number}] switch: {(toggle.IsToggled ? "on" : "off")}");
                    return;
                }
                case CheckBox checkBox:
                {
                    var number = Add("check box", checkBox, () => checkBox.IsChecked = !checkBox.IsChecked, text => checkBox.IsChecked = IsOn(text));
                    Line(depth, $"[{number}] [{(checkBox.IsChecked ? "x" : " ")}]");
                    return;
                }
                case RadioButton radio:
                {
                    var number = Add("radio " + radio.Content, radio, () => radio.IsChecked = true);
                    Line(depth, $"[{number}] ({(radio.IsChecked ? "*" : " ")}) {radio.Content}");
                    return;
                }
                case Picker picker:
                {
                    var options = PickerOptions(picker);
                    var number = Add("picker " + picker.Title, picker, null, text =>
                    {
                        var index = Choose(options, text);
                        if (index >= 0)
                        {
                            picker.SelectedIndex = index;
                        }
                    });
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < options.Count ? options[picker.SelectedIndex] : "(none)";
                    Line(depth, $"[{number}] picker{Quoted(picker.Title)}: {selected}   options: {string.Join(" | ", options.Select((o, i) => $"{i + 1}. {o}"))}");
                    return;
                }
                case DatePicker datePicker:
                {
                    var number = Add("date", datePicker, null, text =>
                    {
                        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                        {
                            datePicker.Date = date;
                        }
                    });
                    // The date is always written as year-month-day, whatever the picker's Format
                    // property holds. A Xamarin.Forms date picker on a real screen shows its Date
                    // in that Format, which is the short date pattern by default.
                    Line(depth, $"[{number}] date: {datePicker.Date:yyyy-MM-dd}");
                    return;
                }
                case TimePicker timePicker:
                {
                    var number = Add("time", timePicker, null, text =>
                    {
                        if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var time))
                        {
                            timePicker.Time = time;
                        }
                    });
                    // The time is always written as hours and minutes of the TimeSpan, whatever
                    // the picker's Format property holds. A Xamarin.Forms time picker on a real
                    // screen shows its Time in that Format, which is the short time pattern by
                    // default.
                    Line(depth, $"[{number}] time: {timePicker.Time:hh\\:mm}");
                    return;
                }
                case Slider slider:
                {
                    var number = Add("slider", slider, null, text => slider.Value = ParseDouble(text, slider.Value));
                    Line(depth, $"[{number}] slider: {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})");
                    return;
                }
                case Stepper stepper:
                {
                    // A tap on the numbered stepper only steps up by Increment, stopping at
                    // Maximum. A Xamarin.Forms stepper on a real screen has both a minus and a
                    // plus button. Here, a lower value can only be reached by typing it, which
                    // sets Value directly (text that does not parse keeps the old value).
                    var number = Add("stepper", stepper, () => stepper.Value = Math.Min(stepper.Maximum, stepper.Value + stepper.Increment),
                        text => stepper.Value = ParseDouble(text, stepper.Value));
                    Line(depth, $"[{number}] stepper: {stepper.Value:0.##}");
                    return;
                }
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Line(depth, "(busy...)");
                    }
                    return;
                case ProgressBar progress:
                    Line(depth, $"progress: {progress.Progress:P0}");
                    return;
                case Image image:
                    if (image.Source != null)
                    {
                        Line(depth, $"image {Source(image.Source)}");
                    }
                    return;
                case BoxView _:
                    return;
                case WebView webView:
                    WriteWebView(webView, depth);
                    return;
                case ListView listView:
                    WriteListView(listView, depth);
                    return;
                case ItemsView itemsView:
                    WriteItemsView(itemsView, depth);
                    return;
                case TableView tableView:
                    foreach (var section in tableView.Root)
                    {
                        if (!string.IsNullOrEmpty(section.Title))
                        {
                            Line(depth, "-- " + section.Title + " --");
                        }
                        foreach (var cell in section)
                        {
                            var c = cell;
                            var number = Add("cell", c, () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(c, null));
                            Line(depth, $"[{number}] item");
                            WriteCell(c, depth + 1);
                        }
                    }
                    return;
            }

            if (IsXamarinFormsType(element.GetType()))
            {
                if (element is Layout layout && !(element is ScrollView) && !(element is ContentView) && !(element is Frame))
                {
                    foreach (var child in OrderedChildren(layout))
                    {
                        Walk(child, depth);
                    }
                    return;
                }
                WalkChildren(element, depth);
                return;
            }

            WriteStandIn(element, depth);
        }

        private static bool IsXamarinFormsType(Type type)
        {
            return type.Assembly == typeof(View).Assembly;
        }

        /// <summary>
        /// A grid's children in reading order (row, then column); other layouts as they are.
        /// </summary>
        private static IEnumerable<Element> OrderedChildren(Layout layout)
        {
            var children = ((IElementController)layout).LogicalChildren.ToList();
            if (layout is Grid)
            {
                return children.Select((c, i) => (c, i))
                    .OrderBy(x => x.c is BindableObject b ? Grid.GetRow(b) : 0)
                    .ThenBy(x => x.c is BindableObject b ? Grid.GetColumn(b) : 0)
                    .ThenBy(x => x.i)
                    .Select(x => x.c);
            }
            return children;
        }

        private void WriteLabel(Label label, int depth)
        {
            var text = LabelText(label);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // Spans that can be tapped (links in formatted text) are numbered.
            var spans = label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();
            if (spans != null && spans.Count > 0)
            {
                foreach (var span in spans)
                {
                    var s = span;
                    var number = Add("link " + s.Text, s, () => Tapped(s.GestureRecognizers.OfType<TapGestureRecognizer>().First(), label));
                    text = text + $"   [{number}] {Clean(s.Text)}";
                }
            }
            foreach (var line in text.Split('\n'))
            {
                Line(depth, line.TrimEnd('\r'));
            }
        }

        private string LineOf(View view)
        {
            if (view is Label label)
            {
                return LabelText(label).Replace('\n', ' ');
            }
            if (view is Image image)
            {
                return "image " + Source(image.Source);
            }
            return view.GetType().Name;
        }

        public static string LabelText(Label label)
        {
            string text;
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
            {
                text = string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }
            else
            {
                text = label.Text;
            }
            if (text != null && label.TextType == TextType.Html)
            {
                text = HtmlText(text);
            }
            return Clean(text);
        }

        public static string HtmlText(string html)
        {
            var document = new HtmlAgilityPack.HtmlDocument();
            document.LoadHtml(html);
            return PhoneBrowser.TextOf(document.DocumentNode);
        }

        /// <summary>
        /// Icon-font glyphs (private-use characters) are written as their code.
        /// </summary>
        public static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text ?? "";
            }
            var builder = new StringBuilder();
            foreach (var c in text)
            {
                if (c >= '\uE000' && c <= '\uF8FF')
                {
                    builder.Append($"<icon {(int)c:x4}>");
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        private static string Quoted(string text) => string.IsNullOrEmpty(text) ? "" : $" '{text}'";

        private static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case StreamImageSource _: return "(picture)";
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return Clean(font.Glyph);
                case null: return "";
                default: return source.GetType().Name;
            }
        }

        /// <summary>
        /// The first texts inside a view, to name it.
        /// </summary>
        private string Summary(Element element)
        {
            var texts = new List<string>();
            void Collect(Element e)
            {
                if (texts.Count >= 3 || e is VisualElement v && !v.IsVisible)
                {
                    return;
                }
                if (e is Label l)
                {
                    var t = LabelText(l);
                    if (!string.IsNullOrWhiteSpace(t))
                    {
                        texts.Add(t.Replace('\n', ' '));
                    }
                    return;
                }
                if (e is Button b && !string.IsNullOrWhiteSpace(b.Text))
                {
                    texts.Add(b.Text);
                    return;
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                {
                    Collect(child);
                }
            }
            Collect(element);
            var summary = string.Join(" / ", texts);
            return summary.Length > 60 ? summary.Substring(0, 57) + "..." : summary;
        }

        private static bool IsOn(string text)
        {
            text = (text ?? "").Trim().ToLowerInvariant();
            return text == "on" || text == "true" || text == "yes" || text == "1" || text == "x";
        }

        private static double ParseDouble(string text, double fallback)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;
        }

        /// <summary>
        /// An option by its number (1-based) or its text.
        /// </summary>
        public static int Choose(IList<string> options, string text)
        {
            text = (text ?? "").Trim();
            var exact = options.IndexOf(text);
            if (exact >= 0)
            {
                return exact;
            }
            var caseless = options.Select((o, i) => (o, i)).FirstOrDefault(x => string.Equals(x.o, text, StringComparison.OrdinalIgnoreCase));
            if (caseless.o != null)
            {
                return caseless.i;
            }
            if (int.TryParse(text, out var number) && number >= 1 && number <= options.Count)
            {
                return number - 1;
            }
            return -1;
        }

        private static List<string> PickerOptions(Picker picker)
        {
            if (picker.ItemsSource != null)
            {
                return picker.ItemsSource.Cast<object>().Select(o => DisplayOf(o, picker.ItemDisplayBinding)).ToList();
            }
            return picker.Items.ToList();
        }

        private static string DisplayOf(object item, BindingBase binding)
        {
            if (binding is Binding b && !string.IsNullOrEmpty(b.Path) && item != null)
            {
                var property = item.GetType().GetProperty(b.Path);
                if (property != null)
                {
                    return property.GetValue(item)?.ToString();
                }
            }
            return item?.ToString();
        }

        /// <summary>
        /// Types as a person would: focus, the text, the done key, leaving the field.
        /// </summary>
        public static void TypeInto(InputView input, string text, Action completed)
        {
            SetFocused(input, true);
            input.Text = text;
            completed?.Invoke();
            SetFocused(input, false);
        }

        public static void SetFocused(VisualElement element, bool focused)
        {
            if (IsFocusedKeyField?.GetValue(null) is BindablePropertyKey key)
            {
                ((IElementController)element).SetValueFromRenderer(key, focused);
            }
        }

        public static void Tapped(TapGestureRecognizer tap, View view)
        {
            if (SendTappedMethod != null)
            {
                SendTappedMethod.Invoke(tap, new object[] { view });
                return;
            }
            var parameter = tap.CommandParameter;
            if (tap.Command != null && tap.Command.CanExecute(parameter))
            {
                tap.Command.Execute(parameter);
            }
        }

        private void WriteCell(Cell cell, int depth)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    Walk(viewCell.View, depth);
                    break;
                case TextCell textCell:
                    Line(depth, Clean(textCell.Text));
                    if (!string.IsNullOrEmpty(textCell.Detail))
                    {
                        Line(depth, Clean(textCell.Detail));
                    }
                    break;
                case SwitchCell switchCell:
                    Line(depth, $"{switchCell.Text}: {(switchCell.On ? "on" : "off")}");
                    break;
                case EntryCell entryCell:
                    Line(depth, $"{entryCell.Label}: {entryCell.Text}");
                    break;
            }
        }

        private void WriteListView(ListView listView, int depth)
        {
            if (listView.Header is View header)
            {
                Walk(header, depth);
            }
            var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            var controller = (IListViewController)listView;
            if (listView.IsGroupingEnabled)
            {
                for (var g = 0; g < templated.Count; g++)
                {
                    var groupCell = templated[g];
                    var group = templated.GetGroup(g);
                    var headerCell = group.HeaderContent;
                    if (headerCell != null)
                    {
                        WriteCell(headerCell, depth);
                    }
                    for (var i = 0; i < group.Count; i++)
                    {
                        var cell = group[i];
                        var groupIndex = g;
                        var index = i;
                        var number = Add("item", cell, () => controller.NotifyRowTapped(groupIndex, index, cell));
                        Line(depth, $"[{number}] item{(listView.SelectedItem != null && Equals(cell.BindingContext, listView.SelectedItem) ? " *" : "")}");
                        WriteCell(cell, depth + 1);
                    }
                }
            }
            else
            {
                for (var i = 0; i < templated.Count; i++)
                {
                    var cell = templated[i];
                    var index = i;
                    var number = Add("item", cell, () => controller.NotifyRowTapped(index, cell));
                    Line(depth, $"[{number}] item{(listView.SelectedItem != null && Equals(cell.BindingContext, listView.SelectedItem) ? " *" : "")}");
                    WriteCell(cell, depth + 1);
                }
            }
            if (listView.Footer is View footer)
            {
                Walk(footer, depth);
            }
        }

        /// <summary>
        /// The view built for an item from the control's template, kept while the item is there.
        /// </summary>
        private View BuildItem(Element owner, object item, DataTemplate template)
        {
            var built = _built.GetOrCreateValue(owner);
            var key = item ?? "(null)";
            if (built.TryGetValue(key, out var view))
            {
                return view;
            }
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, owner);
            }
            object content = template?.CreateContent();
            if (content is ViewCell cell)
            {
                content = cell.View;
            }
            view = content as View;
            if (view == null)
            {
                view = new Label { Text = item?.ToString() };
            }
            view.BindingContext = item;
            view.Parent = owner;
            built[key] = view;
            return view;
        }

        private void Forget(Element owner, ICollection<object> current)
        {
            if (_built.TryGetValue(owner, out var built))
            {
                foreach (var gone in built.Keys.Where(k => !current.Contains(k)).ToList())
                {
                    built.Remove(gone);
                }
            }
        }

        private void WriteItemsView(ItemsView itemsView, int depth)
        {
            if (itemsView is StructuredItemsView structured && structured.Header is View header)
            {
                Walk(header, depth);
            }
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView)
                {
                    Walk(emptyView, depth);
                }
                else if (itemsView.EmptyView is string emptyText)
                {
                    Line(depth, emptyText);
                }
            }
            var grouped = itemsView is GroupableItemsView groupable && groupable.IsGrouped;
            var rows = new List<object>();
            foreach (var item in items)
            {
                if (grouped && item is IEnumerable group && !(item is string))
                {
                    if (((GroupableItemsView)itemsView).GroupHeaderTemplate != null)
                    {
                        Walk(BuildItem(itemsView, new GroupKey(item), ((GroupableItemsView)itemsView).GroupHeaderTemplate), depth);
                    }
                    foreach (var inner in group)
                    {
                        rows.Add(inner);
                        WriteItem(itemsView, inner, depth);
                    }
                }
                else
                {
                    rows.Add(item);
                    WriteItem(itemsView, item, depth);
                }
            }
            Forget(itemsView, rows);
            if (itemsView is StructuredItemsView withFooter && withFooter.Footer is View footer)
            {
                Walk(footer, depth);
            }
        }

        private class GroupKey
        {
            public GroupKey(object group)
            {
                Group = group;
            }

            public object Group { get; }

            public override bool Equals(object obj) => obj is GroupKey other && ReferenceEquals(other.Group, Group);

            public override int GetHashCode() => RuntimeHelpers.GetHashCode(Group);
        }

        private void WriteItem(ItemsView itemsView, object item, int depth)
        {
            var view = BuildItem(itemsView, item, itemsView.ItemTemplate);
            if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
            {
                var selected = selectable.SelectionMode == SelectionMode.Single
                    ? Equals(selectable.SelectedItem, item)
                    : selectable.SelectedItems?.Contains(item) == true;
                var number = Add("item", item, () =>
                {
                    if (selectable.SelectionMode == SelectionMode.Single)
                    {
                        selectable.SelectedItem = item;
                    }
                    else if (selectable.SelectedItems.Contains(item))
                    {
                        selectable.SelectedItems.Remove(item);
                    }
                    else
                    {
                        selectable.SelectedItems.Add(item);
                    }
                });
                Line(depth, $"[{number}] item{(selected ? " *" : "")}");
                Walk(view, depth + 1);
            }
            else
            {
                Walk(view, depth);
            }
        }

        private void WriteWebView(WebView webView, int depth)
        {
            var state = _browser.State(webView);
            _shot.WebView = webView;
            Line(depth, $"web page: {state.Url ?? "(nothing loaded)"}{(state.Loading ? " (loading...)" : "")}{(state.Error != null ? " (" + state.Error + ")" : "")}");
            if (!string.IsNullOrEmpty(state.Text))
            {
                foreach (var line in state.Text.Split('\n'))
                {
                    Line(depth + 1, line);
                }
            }
            foreach (var control in state.Controls)
            {
                var c = control;
                switch (c.Kind)
                {
                    case "hidden":
                        break;
                    case "link":
                    {
                        var number = Add("link " + c.Label, c, () => _browser.Activate(webView, c));
                        Line(depth + 1, $"[{number}] link: {c.Label} -> {c.Value}");
                        break;
                    }
                    case "submit":
                    {
                        var number = Add("submit " + c.Label, c, () => _browser.Activate(webView, c));
                        Line(depth + 1, $"[{number}] [ {c.Label} ] (submits the form)");
                        break;
                    }
                    case "checkbox":
                    {
                        var number = Add("check " + c.Label, c, () => c.Checked = !c.Checked, text => c.Checked = IsOn(text));
                        Line(depth + 1, $"[{number}] [{(c.Checked ? "x" : " ")}] {c.Label}");
                        break;
                    }
                    case "select":
                    {
                        var number = Add("select " + c.Label, c, null, text =>
                        {
                            var index = Choose(c.Options, text);
                            if (index >= 0)
                            {
                                c.Value = c.Options[index];
                            }
                        });
                        Line(depth + 1, $"[{number}] field '{c.Label}': {c.Value}   options: {string.Join(" | ", c.Options)}");
                        break;
                    }
                    default:
                    {
                        var number = Add("field " + c.Label, c, null, text => c.Value = text);
                        var shown = c.Kind == "password" && !string.IsNullOrEmpty(c.Value) ? new string('*', c.Value.Length) : c.Value;
                        Line(depth + 1, $"[{number}] field '{c.Label}': {shown}");
                        break;
                    }
                }
            }
        }

        // ----- stand-in controls (not Xamarin.Forms' own): read through their public members -----

        private static object Get(object target, string name)
        {
            try
            {
                return target?.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public)?.GetValue(target);
            }
            catch
            {
                return null;
            }
        }

        private static bool IsPopUp(Element element) =>
            element.GetType().GetProperty("IsOpen") != null && element.GetType().GetProperty("PopupView") != null;

        private void WriteStandIn(Element element, int depth)
        {
            var type = element.GetType();
            var children = ((IElementController)element).LogicalChildren.ToList();
            if (IsPopUp(element))
            {
                // What the pop-up layout wraps is part of the page; the pop-up shows over it.
                var popupView = Get(element, "PopupView");
                foreach (var child in children.Where(c => c != popupView))
                {
                    Walk(child, depth);
                }
                OpenPopUp(element);
                return;
            }

            var facts = new List<string>();
            if (Get(element, "IsBusy") is bool busy && busy || Get(element, "IsRunning") is bool running && running)
            {
                facts.Add("(busy...)");
            }
            if (children.Count == 0)
            {
                foreach (var name in new[] { "Title", "Text", "Hint", "HintText", "Value", "Progress", "Label" })
                {
                    var value = Get(element, name);
                    if (value is string || value is double || value is int || value is decimal || value is float || value is DateTime)
                    {
                        var text = Format(value);
                        if (!string.IsNullOrEmpty(text))
                        {
                            facts.Add($"{name.ToLowerInvariant()}: {Clean(text)}");
                        }
                    }
                }
                if (Get(element, "Source") is ImageSource source)
                {
                    facts.Add("image " + Source(source));
                }
                if (Get(element, "InputFileStream") is System.IO.Stream document && document.CanSeek)
                {
                    facts.Add($"document: {document.Length} bytes");
                }
            }

            var writable = children.Count == 0 ? type.GetProperty("Value") ?? type.GetProperty("Text") : null;
            if (writable?.CanWrite == true && writable.GetSetMethod() != null)
            {
                var number = Add(type.Name, element, null, text => SetConverted(element, writable, text));
                Line(depth, $"[{number}] {type.Name}: {string.Join("  ", facts)}");
            }
            else if (facts.Count > 0)
            {
                Line(depth, $"{type.Name}: {string.Join("  ", facts)}");
            }

            // A chart's series and their points.
            if (Get(element, "Series") is IEnumerable series)
            {
                foreach (var s in series.Cast<object>())
                {
                    WriteSeries(s, depth + 1);
                }
            }

            // A map's pins.
            if (Get(element, "Pins") is IEnumerable pins)
            {
                foreach (var pin in pins.Cast<object>())
                {
                    var position = Get(pin, "Position");
                    var where = position == null ? "" : $" at {Format(Get(position, "Latitude"))}, {Format(Get(position, "Longitude"))}";
                    var text = $"pin{(Get(pin, "Label") is string label && label.Length > 0 ? " " + label : "")}{(Get(pin, "Address") is string address && address.Length > 0 ? ", " + address : "")}{where}";
                    var click = pin.GetType().GetMethod("SendMarkerClick", Type.EmptyTypes);
                    if (click != null)
                    {
                        var p = pin;
                        var number = Add(text, pin, () => click.Invoke(p, null));
                        text = $"[{number}] {text}";
                    }
                    Line(depth + 1, text);
                }
            }

            if (children.Count > 0)
            {
                // Items built from the control's template are all written, the one on show marked
                // (a rotator shows one at a time).
                var itemsControl = type.GetProperty("ItemsSource") != null && element is Layout;
                var childDepth = facts.Count > 0 ? depth + 1 : depth;
                foreach (var child in element is Layout layout ? OrderedChildren(layout) : children)
                {
                    if (itemsControl && child is VisualElement visual && !visual.IsVisible)
                    {
                        Line(childDepth, "(item, not on show)");
                        WalkHidden(visual, childDepth + 1);
                    }
                    else
                    {
                        Walk(child, childDepth);
                    }
                }
                return;
            }

            // Content held in properties of view type.
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!typeof(View).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length > 0 || property.Name == "Parent")
                {
                    continue;
                }
                if (property.GetValue(element) is View content && content != element)
                {
                    Walk(content, depth + 1);
                }
            }
        }

        /// <summary>
        /// Writes a view that is not on show, as if it were.
        /// </summary>
        private void WalkHidden(VisualElement element, int depth)
        {
            element.IsVisible = true;
            try
            {
                var saved = _shot.Items.Count;
                Walk(element, depth);
                // What is not on show cannot be tapped.
                _shot.Items.RemoveRange(saved, _shot.Items.Count - saved);
            }
            finally
            {
                element.IsVisible = false;
            }
        }

        private static string Describe(object item)
        {
            if (item == null)
            {
                return "(empty)";
            }
            var text = item.ToString();
            if (text == item.GetType().FullName)
            {
                var values = item.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) || p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(decimal)))
                    .Take(6)
                    .Select(p => $"{p.Name}={Format(p.GetValue(item))}");
                text = string.Join(", ", values);
            }
            return text;
        }

        private void WriteSeries(object series, int depth)
        {
            if (series is VisualElement v && !v.IsVisible)
            {
                return;
            }
            var label = Get(series, "Label") as string ?? Get(series, "Name") as string ?? series.GetType().Name;
            var xPath = Get(series, "XBindingPath") as string;
            var yPath = Get(series, "YBindingPath") as string;
            var points = new List<string>();
            var selectable = Get(series, "EnableDataPointSelection") is bool enabled && enabled && series.GetType().GetProperty("SelectedDataPointIndex")?.CanWrite == true;
            var selectedIndex = Get(series, "SelectedDataPointIndex") is int index ? index : -1;
            if (Get(series, "ItemsSource") is IEnumerable source)
            {
                var i = 0;
                foreach (var point in source.Cast<object>())
                {
                    var x = xPath != null ? point?.GetType().GetProperty(xPath)?.GetValue(point) : null;
                    var y = yPath != null ? point?.GetType().GetProperty(yPath)?.GetValue(point) : null;
                    var text = x != null || y != null ? $"{Format(x)}: {Format(y)}" : Describe(point);
                    if (selectable)
                    {
                        var pointIndex = i;
                        var number = Add("point " + text, point, () => series.GetType().GetMethod("TapDataPoint", new[] { typeof(int) }).Invoke(series, new object[] { pointIndex }));
                        text = $"[{number}] {text}{(pointIndex == selectedIndex ? " *" : "")}";
                    }
                    points.Add(text);
                    i++;
                }
            }
            Line(depth, $"series {label}: {(points.Count == 0 ? "(no points)" : string.Join(", ", points))}");
            // What a doughnut shows in its middle.
            if (Get(series, "CenterView") is View center)
            {
                Walk(center, depth + 1);
            }
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case DateTime date: return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd") : date.ToString("yyyy-MM-dd HH:mm");
                case double d: return d.ToString("0.###", CultureInfo.InvariantCulture);
                case null: return "-";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static void SetConverted(object target, PropertyInfo property, string text)
        {
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = text;
            if (type != typeof(string) && type != typeof(object))
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            if (target is VisualElement visual)
            {
                SetFocused(visual, true);
            }
            property.SetValue(target, value);
            if (target is VisualElement leaving)
            {
                SetFocused(leaving, false);
            }
        }

        // ----- pop-ups (a layout with IsOpen and a PopupView) -----

        private void FindPopUps(Element element, int depth)
        {
            if (element == null)
            {
                return;
            }
            if (IsPopUp(element))
            {
                OpenPopUp(element);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                FindPopUps(child, depth);
            }
        }

        private static readonly Regex NumberedButton = new Regex(@"^\s*\[\d+\] \[ .* \]( \(disabled\))?$");
        private static readonly Regex Numbered = new Regex(@"\[\d+\] ");

        /// <summary>
        /// An open pop-up becomes a dialog: its text, and its buttons (pressed for real).
        /// </summary>
        private void OpenPopUp(Element popUpLayout)
        {
            var open = Get(popUpLayout, "IsOpen") is bool isOpen && isOpen;
            var existing = _dialogs.Open().FirstOrDefault(d => d.Owner == popUpLayout);
            if (!open)
            {
                if (existing != null)
                {
                    _dialogs.Answer(existing, -2);
                }
                return;
            }
            var popupView = Get(popUpLayout, "PopupView") as Element;
            var message = PopUpText(popupView, out var buttons);
            if (existing != null)
            {
                existing.Message = message;
                return;
            }

            var dialog = new PhoneDialog { Kind = "pop-up", Owner = popUpLayout, Message = message };
            if (Get(popupView, "ShowHeader") is bool showHeader && showHeader)
            {
                dialog.Title = Get(popupView, "HeaderTitle") as string;
            }
            dialog.Buttons.AddRange(buttons.Select(b => b.Text));
            var decline = Get(popupView, "DeclineButtonText") as string;
            dialog.CancelIndex = buttons.FindIndex(b => b.Text == decline || b.Text == "X");
            dialog.Answer = (index, text) =>
            {
                if (index >= 0 && index < buttons.Count)
                {
                    ((IButtonController)buttons[index]).SendClicked();
                }
            };
            _dialogs.Open(dialog);
        }

        /// <summary>
        /// The text a pop-up shows, without its buttons, which come back on their own.
        /// </summary>
        private string PopUpText(Element popupView, out List<Button> buttons)
        {
            buttons = new List<Button>();
            if (popupView == null)
            {
                return null;
            }
            var found = buttons;
            void FindButtons(Element e)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return;
                }
                if (e is Button b)
                {
                    found.Add(b);
                    return;
                }
                foreach (var child in ((IElementController)e).LogicalChildren)
                {
                    FindButtons(child);
                }
            }
            FindButtons(popupView);

            var savedText = _text;
            var savedItems = _shot.Items.Count;
            _text = new StringBuilder();
            var visible = ((VisualElement)popupView).IsVisible;
            ((VisualElement)popupView).IsVisible = true;
            try
            {
                WalkChildren(popupView, 0);
            }
            finally
            {
                ((VisualElement)popupView).IsVisible = visible;
            }
            var lines = _text.ToString().Split('\n')
                .Where(l => l.Trim().Length > 0 && !NumberedButton.IsMatch(l))
                .Select(l => Numbered.Replace(l, ""));
            _text = savedText;
            _shot.Items.RemoveRange(savedItems, _shot.Items.Count - savedItems);
            return string.Join("\n", lines);
        }
    }
}
