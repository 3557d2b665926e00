// Stand-in for the alert and action-sheet dialogs of Xamarin.Forms.Platform.Android (not served
// here), a plain stand-in: each alert or action sheet that a page raises is printed, recorded and
// answered at once, with the next queued button text, else its accept button (cancel when there is
// none) or its first choice.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class ShownAlert
    {
        internal ShownAlert(bool isActionSheet, string title, string message, IReadOnlyList<string> buttons, string answer)
        {
            IsActionSheet = isActionSheet;
            Title = title;
            Message = message;
            Buttons = buttons;
            Answer = answer;
        }

        public bool IsActionSheet { get; }

        public string Title { get; }

        /// <summary>Null for an action sheet.</summary>
        public string Message { get; }

        /// <summary>Alert: accept (when there is one), cancel. Action sheet: destruction (when there
        /// is one), the choices, cancel (when there is one).</summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>The button text pressed.</summary>
        public string Answer { get; }

        public override string ToString() => (IsActionSheet ? "[ActionSheet] " : "[Alert] ") + Title + (Message == null ? "" : ": " + Message)
            + " [" + string.Join("/", Buttons) + "] -> " + Answer;
    }

    public static class FormsAlerts
    {
        private static readonly object mGate = new object();
        private static readonly object mSubscriber = new object();
        private static readonly List<ShownAlert> mShown = new List<ShownAlert>();

        /// <summary>Button texts to press, one for each alert or action sheet to come, in order.</summary>
        public static ConcurrentQueue<string> Answers { get; } = new ConcurrentQueue<string>();

        /// <summary>Every alert and action sheet shown, in order, with its answer.</summary>
        public static IReadOnlyList<ShownAlert> Shown
        {
            get
            {
                lock (mGate)
                {
                    return mShown.ToList();
                }
            }
        }

        /// <summary>Forgets the alerts shown and the answers still queued.</summary>
        public static void Clear()
        {
            lock (mGate)
            {
                mShown.Clear();
                Answers.Clear();
            }
        }

        internal static void Subscribe()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(mSubscriber, Page.AlertSignalName, (page, args) =>
            {
                var buttons = new[] { args.Accept, args.Cancel }.Where(b => b != null).ToList();
                var answer = Press(false, args.Title, args.Message, buttons, buttons[0]);
                args.SetResult(args.Accept != null && answer == args.Accept);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(mSubscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var choices = (args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
                var buttons = new[] { args.Destruction }.Concat(choices).Concat(new[] { args.Cancel }).Where(b => b != null).ToList();
                args.SetResult(Press(true, args.Title, null, buttons, choices.FirstOrDefault() ?? buttons.FirstOrDefault()));
            });
        }

        private static string Press(bool isActionSheet, string title, string message, IReadOnlyList<string> buttons, string fallback)
        {
            var answer = Answers.TryDequeue(out var queued) ? queued : fallback;
            if (!buttons.Contains(answer))
            {
                Console.WriteLine("[Alert] \"" + answer + "\" is not a button of \"" + title + "\"; pressing \"" + fallback + "\"");
                answer = fallback;
            }

            var shown = new ShownAlert(isActionSheet, title, message, buttons, answer);
            lock (mGate)
            {
                mShown.Add(shown);
            }

            Console.WriteLine(shown);
            return answer;
        }
    }
}
