// Stands in for the Android dialogs that Xamarin.Forms.Platform.Android opens for
// Page.DisplayAlert, DisplayActionSheet and DisplayPromptAsync (AlertDialog and friends): the
// "Xamarin.SendAlert", "Xamarin.ShowActionSheet" and "Xamarin.SendPrompt" messages are kept as
// dialogs waiting on the screen until the user answers. They may come from any thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn.Host
{
    /// <summary>A dialog waiting for the user.</summary>
    public sealed class PendingDialog
    {
        internal PendingDialog(object args)
        {
            Arguments = args;
        }

        /// <summary>AlertArguments, ActionSheetArguments or PromptArguments.</summary>
        public object Arguments { get; }

        public string Kind => Arguments is AlertArguments ? "alert" : Arguments is ActionSheetArguments ? "actionsheet"
            : Arguments is PhotoPickRequest ? "photo-picker" : "prompt";

        public string Title => (Arguments as AlertArguments)?.Title ?? (Arguments as ActionSheetArguments)?.Title ?? (Arguments as PromptArguments)?.Title;

        public string Message => (Arguments as AlertArguments)?.Message ?? (Arguments as PromptArguments)?.Message;

        /// <summary>The buttons in the order Android shows them.</summary>
        public IReadOnlyList<string> Buttons
        {
            get
            {
                var list = new List<string>();
                switch (Arguments)
                {
                    case AlertArguments a:
                        if (a.Accept != null) list.Add(a.Accept);
                        if (a.Cancel != null) list.Add(a.Cancel);
                        break;
                    case ActionSheetArguments s:
                        if (s.Destruction != null) list.Add(s.Destruction);
                        list.AddRange(s.Buttons ?? Enumerable.Empty<string>());
                        if (s.Cancel != null) list.Add(s.Cancel);
                        break;
                    case PromptArguments p:
                        if (p.Accept != null) list.Add(p.Accept);
                        if (p.Cancel != null) list.Add(p.Cancel);
                        break;
                    case PhotoPickRequest _:
                        list.Add("photo <file path>");
                        list.Add("photo cancel");
                        break;
                }
                return list;
            }
        }
    }

    internal sealed class Dialogs
    {
        private readonly object _lock = new object();
        private readonly List<PendingDialog> _pending = new List<PendingDialog>();
        private readonly MainThread _main;

        public Dialogs(MainThread main)
        {
            _main = main;
        }

        public void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => Add(args));
        }

        /// <summary>Opens a dialog (the messages above, or the photo picker).</summary>
        internal void Add(object args)
        {
            lock (_lock) _pending.Add(new PendingDialog(args));
            _main.MarkActivity();
        }

        public bool Any
        {
            get { lock (_lock) return _pending.Count > 0; }
        }

        public IReadOnlyList<PendingDialog> Pending
        {
            get { lock (_lock) return _pending.ToList(); }
        }

        /// <summary>Forgets every dialog (a new app start).</summary>
        public void Clear()
        {
            lock (_lock) _pending.Clear();
        }

        /// <summary>
        /// Answers the top dialog: a button by its text; for a prompt any other text is typed in
        /// and accepted. The result is set on a pool thread, so an app blocked on the main thread
        /// waiting for this dialog is released; awaits on the main thread still resume there.
        /// Returns an error message, or null.
        /// </summary>
        public string Answer(string text)
        {
            PendingDialog dialog;
            lock (_lock)
            {
                if (_pending.Count == 0) return "no dialog is open";
                dialog = _pending[_pending.Count - 1];
            }
            text = text ?? "";
            Action resolve;
            switch (dialog.Arguments)
            {
                case AlertArguments a:
                    {
                        var match = Match(text, a.Accept, a.Cancel);
                        if (match == null) return "no button \"" + text + "\" in the alert";
                        bool result = a.Accept != null && match == a.Accept;
                        resolve = () => a.SetResult(result);
                        break;
                    }
                case ActionSheetArguments s:
                    {
                        var buttons = new List<string>();
                        if (s.Destruction != null) buttons.Add(s.Destruction);
                        buttons.AddRange(s.Buttons ?? Enumerable.Empty<string>());
                        if (s.Cancel != null) buttons.Add(s.Cancel);
                        var match = Match(text, buttons.ToArray());
                        if (match == null) return "no button \"" + text + "\" in the action sheet";
                        resolve = () => s.SetResult(match);
                        break;
                    }
                case PromptArguments p:
                    {
                        string result;
                        if (p.Cancel != null && text == p.Cancel) result = null;
                        else if (p.Accept != null && text == p.Accept) result = p.InitialValue ?? "";
                        else result = p.MaxLength >= 0 && text.Length > p.MaxLength ? text.Substring(0, p.MaxLength) : text;
                        resolve = () => p.SetResult(result);
                        break;
                    }
                case PhotoPickRequest _:
                    return "the photo picker is open: photo <file path> or photo cancel";
                default:
                    return "unknown dialog";
            }
            lock (_lock) _pending.Remove(dialog);
            _main.MarkActivity();
            Task.Run(resolve);
            return null;
        }

        /// <summary>Answers the open photo picker: a file's path, or null for cancel. Returns
        /// an error message, or null.</summary>
        public string AnswerPhoto(string path)
        {
            PendingDialog dialog;
            lock (_lock)
            {
                dialog = _pending.LastOrDefault(d => d.Arguments is PhotoPickRequest);
                if (dialog == null) return "no photo picker is open";
                if (_pending[_pending.Count - 1] != dialog) return "a dialog is open above the photo picker: answer it first";
                _pending.Remove(dialog);
            }
            _main.MarkActivity();
            var request = (PhotoPickRequest)dialog.Arguments;
            Task.Run(() => request.SetResult(path));
            return null;
        }

        private static string Match(string text, params string[] buttons)
        {
            return buttons.FirstOrDefault(x => x != null && x == text)
                ?? buttons.FirstOrDefault(x => x != null && x.Trim() == text.Trim())
                ?? buttons.FirstOrDefault(x => x != null && string.Equals(x.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
        }
    }
}
