// Stands in for the platform's alert, action sheet and prompt dialogs (answered from typed input).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// One open dialog: its text, its buttons and what answering does.
    /// </summary>
    public class PhoneDialog
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public List<string> Buttons { get; set; } = new List<string>();
        /// <summary>
        /// The button that back (or a dismissal) presses; -1 when there is none.
        /// </summary>
        public int CancelIndex { get; set; } = -1;
        public bool TakesText { get; set; }
        public string Placeholder { get; set; }
        /// <summary>
        /// Called on the main loop with the chosen button and the typed text (prompts).
        /// </summary>
        public Action<int, string> Answer { get; set; }
        /// <summary>
        /// The object the dialog belongs to (a pop-up control), so it is listed once.
        /// </summary>
        public object Owner { get; set; }
    }

    /// <summary>
    /// Receives DisplayAlert, DisplayActionSheet and DisplayPromptAsync through MessagingCenter, as
    /// a platform head does, and keeps them open until they are answered.
    /// </summary>
    public class Dialogs
    {
        private readonly List<PhoneDialog> _open = new List<PhoneDialog>();
        private readonly object _lock = new object();

        public void Subscribe()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new PhoneDialog { Kind = "alert", Title = args.Title, Message = args.Message };
                if (args.Accept != null)
                {
                    dialog.Buttons.Add(args.Accept);
                }
                if (args.Cancel != null)
                {
                    dialog.Buttons.Add(args.Cancel);
                    dialog.CancelIndex = dialog.Buttons.Count - 1;
                }
                dialog.Answer = (index, text) => args.SetResult(args.Accept != null && index == 0);
                Open(dialog);
            });

            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new PhoneDialog { Kind = "action sheet", Title = args.Title };
                if (args.Destruction != null)
                {
                    dialog.Buttons.Add(args.Destruction);
                }
                dialog.Buttons.AddRange(args.Buttons?.Where(b => b != null) ?? Enumerable.Empty<string>());
                if (args.Cancel != null)
                {
                    dialog.Buttons.Add(args.Cancel);
                    dialog.CancelIndex = dialog.Buttons.Count - 1;
                }
                dialog.Answer = (index, text) => args.SetResult(index >= 0 && index < dialog.Buttons.Count ? dialog.Buttons[index] : args.Cancel);
                Open(dialog);
            });

            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                var dialog = new PhoneDialog
                {
                    Kind = "prompt",
                    Title = args.Title,
                    Message = args.Message,
                    TakesText = true,
                    Placeholder = args.Placeholder,
                };
                dialog.Buttons.Add(args.Accept ?? "OK");
                dialog.Buttons.Add(args.Cancel ?? "Cancel");
                dialog.CancelIndex = 1;
                dialog.Answer = (index, text) => args.SetResult(index == 0 ? (text ?? args.InitialValue ?? "") : null);
                Open(dialog);
            });
        }

        public void Open(PhoneDialog dialog)
        {
            lock (_lock)
            {
                _open.Add(dialog);
            }
        }

        /// <summary>
        /// Open dialogs, the one on top last.
        /// </summary>
        public IReadOnlyList<PhoneDialog> Open()
        {
            lock (_lock)
            {
                return _open.ToList();
            }
        }

        public PhoneDialog Top
        {
            get { lock (_lock) return _open.LastOrDefault(); }
        }

        /// <summary>
        /// Answers a dialog with a button (by index) and, for a prompt, the typed text.
        /// </summary>
        public void Answer(PhoneDialog dialog, int buttonIndex, string text = null)
        {
            lock (_lock)
            {
                if (!_open.Remove(dialog))
                {
                    return;
                }
            }
            dialog.Answer?.Invoke(buttonIndex, text);
        }

        public void Clear()
        {
            lock (_lock)
            {
                _open.Clear();
            }
        }
    }
}
