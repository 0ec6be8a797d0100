// Stands in for the phone's touch screen: typed commands act on the numbered views of the printed screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using BralaVik.Phone.Platform;

namespace BralaVik.Phone.Screen
{
    /// <summary>
    /// Reads commands, acts on the screen, lets the app run and prints the screen again:
    /// <c>tap N</c>, <c>type N text</c>, <c>back</c>, an answer to an open dialog (its button's
    /// text or number), <c>submit</c> (a web page's form), <c>wait S</c>, <c>screen</c>,
    /// <c>quit</c>. Standard input can be piped; the end of it ends the run.
    /// </summary>
    public class PhoneConsole
    {
        private readonly MainLoop _loop;
        private readonly TextWriter _out;
        private readonly ScreenPrinter _printer;
        private ScreenShot _last;
        private string _lastPrinted;
        private bool _inBackground;

        /// <summary>
        /// How long the screen must stay the same before it is taken as settled.
        /// </summary>
        public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(1200);

        /// <summary>
        /// The longest a command waits for the screen to settle.
        /// </summary>
        public TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(30);

        public ScreenPrinter Printer => _printer;

        /// <summary>
        /// Commands the program adds (name, then what follows it on the line).
        /// </summary>
        public Dictionary<string, Action<string>> ExtraCommands { get; } = new Dictionary<string, Action<string>>();

        /// <summary>
        /// Writes each command before its result (for piped input, where nothing shows what was typed).
        /// </summary>
        public bool EchoCommands { get; set; } = true;

        public PhoneConsole(TextWriter output = null)
        {
            _loop = PhonePlatform.Loop;
            _out = output ?? Console.Out;
            _printer = new ScreenPrinter(PhonePlatform.Dialogs, PhonePlatform.Browser);
        }

        /// <summary>
        /// Looks at the screen now (without printing).
        /// </summary>
        public ScreenShot Look()
        {
            PhonePlatform.Lifecycle.Update();
            return _printer.Capture();
        }

        /// <summary>
        /// Pumps the loop until the screen has not changed for <see cref="Quiet"/>.
        /// </summary>
        public ScreenShot Settle(TimeSpan? max = null)
        {
            var limit = max ?? MaxSettle;
            var watch = Stopwatch.StartNew();
            var shot = Look();
            var since = Stopwatch.StartNew();
            while (watch.Elapsed < limit && !PhonePlatform.QuitRequested)
            {
                _loop.RunFor(TimeSpan.FromMilliseconds(200));
                var next = Look();
                if (next.Text != shot.Text)
                {
                    shot = next;
                    since.Restart();
                }
                else if (since.Elapsed >= Quiet)
                {
                    break;
                }
            }
            return Look();
        }

        public void Print(ScreenShot shot)
        {
            _last = shot;
            _lastPrinted = shot.Text;
            _out.Write(shot.Text);
            _out.Flush();
        }

        /// <summary>
        /// Runs commands from <paramref name="input"/> until quit, the app closing, or the end of
        /// the input. While no command comes, the app keeps running and a changed screen is printed.
        /// </summary>
        public void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
                catch (Exception)
                {
                }
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "phone input" };
            reader.Start();

            Print(Settle());
            var idle = Stopwatch.StartNew();
            while (!PhonePlatform.QuitRequested)
            {
                if (lines.TryTake(out var line, 0))
                {
                    if (EchoCommands)
                    {
                        _out.WriteLine("> " + line);
                    }
                    if (!Execute(line))
                    {
                        break;
                    }
                    if (PhonePlatform.QuitRequested)
                    {
                        break;
                    }
                    Print(Settle());
                    idle.Restart();
                    continue;
                }
                if (lines.IsCompleted)
                {
                    break;
                }
                _loop.RunFor(TimeSpan.FromMilliseconds(100));
                if (idle.Elapsed > TimeSpan.FromSeconds(1))
                {
                    idle.Restart();
                    var now = Look();
                    if (now.Text != _lastPrinted)
                    {
                        var settled = Settle(TimeSpan.FromSeconds(5));
                        if (settled.Text != _lastPrinted)
                        {
                            Print(settled);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries out one command. Returns false when the run should end.
        /// </summary>
        public bool Execute(string line)
        {
            line = (line ?? "").Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            var parts = line.Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            if (_inBackground && verb != "quit" && verb != "exit")
            {
                // Any command brings the app back to the front.
                _inBackground = false;
                _out.WriteLine("[phone] the app comes back to the front");
                Application.Current?.SendResume();
                _loop.Drain();
                _last = Look();
            }
            var shot = _last ?? Look();
            var dialog = PhonePlatform.Dialogs.Top;

            try
            {
                switch (verb)
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "wait":
                        var seconds = double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s) ? s : 1;
                        _loop.RunFor(TimeSpan.FromSeconds(seconds));
                        return true;
                    case "screen":
                    case "look":
                        return true;
                    case "back":
                        Back(dialog);
                        return true;
                    case "items":
                        foreach (var item in shot.Items)
                        {
                            _out.WriteLine($"[{item.Number}] {item.Description} ({item.Target?.GetType().Name})");
                        }
                        return true;
                    case "help":
                        _out.WriteLine("commands: tap N | type N text | back | <button text or number> (open dialog) | submit | wait S | screen | items | "
                            + string.Join("", ExtraCommands.Keys.Select(k => k + " | ")) + "quit");
                        return true;
                }
                if (ExtraCommands.TryGetValue(verb, out var extra))
                {
                    extra(rest);
                    return true;
                }

                if (dialog != null && Answer(dialog, verb, rest, line))
                {
                    return true;
                }

                switch (verb)
                {
                    case "tap":
                    {
                        var item = Find(shot, rest);
                        if (item == null)
                        {
                            return true;
                        }
                        if (item.Tap != null)
                        {
                            item.Tap();
                        }
                        else
                        {
                            _out.WriteLine($"[phone] {item.Number} can only be typed into (type {item.Number} text)");
                        }
                        return true;
                    }
                    case "type":
                    {
                        var typeParts = rest.Split(new[] { ' ' }, 2);
                        var item = Find(shot, typeParts[0]);
                        if (item == null)
                        {
                            return true;
                        }
                        var text = typeParts.Length > 1 ? typeParts[1] : "";
                        if (item.Type != null)
                        {
                            item.Type(text);
                        }
                        else
                        {
                            _out.WriteLine($"[phone] {item.Number} takes no text");
                        }
                        return true;
                    }
                    case "submit":
                    {
                        var webView = shot.WebView;
                        if (webView == null || !PhonePlatform.Browser.Submit(webView))
                        {
                            _out.WriteLine("[phone] no form to submit");
                        }
                        return true;
                    }
                }

                // A bare number taps.
                if (int.TryParse(verb, out _) && parts.Length == 1)
                {
                    return Execute("tap " + verb);
                }
                _out.WriteLine($"[phone] unknown command: {line} (try help)");
            }
            catch (Exception e)
            {
                _out.WriteLine($"[phone] the command failed: {e.GetBaseException().Message}");
            }
            return true;
        }

        private ScreenItem Find(ScreenShot shot, string number)
        {
            if (!int.TryParse(number, out var n) || n < 1 || n > shot.Items.Count)
            {
                _out.WriteLine($"[phone] no item {number} on the screen");
                return null;
            }
            return shot.Items[n - 1];
        }

        /// <summary>
        /// An answer to the open dialog: a button's number or text (also "tap N"); a prompt also
        /// takes any other text as what is typed.
        /// </summary>
        private bool Answer(PhoneDialog dialog, string verb, string rest, string line)
        {
            var choice = line;
            if (verb == "tap" || verb == "answer")
            {
                choice = rest;
            }
            var index = ScreenPrinter.Choose(dialog.Buttons, choice);
            if (index >= 0)
            {
                PhonePlatform.Dialogs.Answer(dialog, index);
                return true;
            }
            if (dialog.TakesText && verb != "tap")
            {
                PhonePlatform.Dialogs.Answer(dialog, 0, verb == "type" ? rest : line);
                return true;
            }
            _out.WriteLine($"[phone] answer the {dialog.Kind} first: {string.Join(" | ", dialog.Buttons.Select((b, i) => $"{i + 1}. {b}"))}");
            return true;
        }

        /// <summary>
        /// The back button: closes a dialog, or lets the page handle it, or pops a modal page or the
        /// navigation stack; at the root it leaves the app.
        /// </summary>
        private void Back(PhoneDialog dialog)
        {
            if (dialog != null)
            {
                if (dialog.CancelIndex >= 0)
                {
                    PhonePlatform.Dialogs.Answer(dialog, dialog.CancelIndex);
                }
                else
                {
                    _out.WriteLine($"[phone] the {dialog.Kind} stays open");
                }
                return;
            }
            var app = Application.Current;
            var main = app?.MainPage;
            if (main == null)
            {
                return;
            }
            var modals = main.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                var modal = modals[modals.Count - 1];
                if (!modal.SendBackButtonPressed())
                {
                    main.Navigation.PopModalAsync();
                }
                return;
            }
            if (!main.SendBackButtonPressed())
            {
                _out.WriteLine("[phone] back leaves the app: it goes to the background (the next command brings it back)");
                _inBackground = true;
                app.SendSleep();
            }
        }
    }
}
