// Stand-in for iikoFront (the host): the cashier's screen as a plug-in talks to it — pop-ups answered by the next input line.
using System;
using System.IO;
using Resto.Front.Api;
using Resto.Front.Api.UI;

namespace FrontHost.Front
{
    public sealed class ConsoleViewManager : IViewManager
    {
        private readonly InMemoryFront _front;

        public ConsoleViewManager(InMemoryFront front) => _front = front;

        public void ChangeProgressBarMessage(string message) => _front.Write($"[progress] {message}");

        public bool ShowYesNoPopup(string title, string message)
        {
            var answer = _front.Ask($"[popup] {title}: {message} (yes/no)");
            return answer != null && (answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase) || answer.Trim() == "да");
        }

        /// <summary>
        /// The line comes back as text where text is asked for (a PIN), else as a card track; an empty line as cancelled.
        /// </summary>
        public InputDialogResult ShowInputDialog(string title, InputDialogTypes types)
        {
            var answer = _front.Ask($"[input] {title} ({types})")?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }

            return types.HasFlag(InputDialogTypes.String) ? new StringInputDialogResult { Result = answer } : new CardInputDialogResult { FullCardTrack = answer };
        }
    }

    /// <summary>
    /// The host's log: one console line per message.
    /// </summary>
    public sealed class ConsoleLog : ILog
    {
        private readonly InMemoryFront _front;

        public ConsoleLog(InMemoryFront front) => _front = front;

        public void Debug(string message) => _front.Write($"[log] DBG {message}");

        public void Info(string message) => _front.Write($"[log] INF {message}");

        public void Warn(string message) => _front.Write($"[log] WRN {message}");

        public void Error(string message) => _front.Write($"[log] ERR {message}");
    }
}
