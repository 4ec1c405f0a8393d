/*
 * Detects barcode-scanner input in plugin windows by timing keystrokes. Characters that arrive
 * within 100 ms of each other collect in a buffer. An Enter within 100 ms of the last character
 * publishes the buffer on BarcodeScanned. Slower typing resets the buffer, so keyboard input is
 * not taken for a scan. Each attached window has its own buffer, and all windows share one
 * subject.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf.Services
{
    /// <inheritdoc />
    internal sealed class DialogNotifyService : IDialogNotifyService
    {
        /// <summary>
        /// Наибольший промежуток между символами сканера: ввод медленнее - ввод с клавиатуры
        /// </summary>
        private static readonly TimeSpan MaxKeyInterval = TimeSpan.FromMilliseconds(100);

        private readonly Subject<string> _barcodeScanned = new Subject<string>();

        /// <inheritdoc />
        public IObservable<string> BarcodeScanned => _barcodeScanned.AsObservable();

        /// <summary>
        /// Слушать ввод сканера в окне: символы подряд с промежутком не больше <see cref="MaxKeyInterval"/>, затем Enter
        /// </summary>
        internal void Attach(Window window)
        {
            var buffer = new StringBuilder();
            var lastInput = DateTime.MinValue;

            TextCompositionEventHandler onTextInput = (s, e) =>
            {
                var now = DateTime.UtcNow;
                // A gap longer than MaxKeyInterval starts a new sequence; because lastInput starts
                // at DateTime.MinValue, the first character always clears the buffer.
                if (now - lastInput > MaxKeyInterval)
                {
                    buffer.Clear();
                }

                foreach (var symbol in e.Text)
                {
                    // Control characters in text input are skipped; Enter is handled separately in
                    // PreviewKeyDown.
                    if (!char.IsControl(symbol))
                    {
                        buffer.Append(symbol);
                    }
                }

                lastInput = now;
            };
            KeyEventHandler onKeyDown = (s, e) =>
            {
                if (e.Key != Key.Enter)
                {
                    return;
                }

                // Characters at 0, 30 and 60 ms with Enter at 90 ms publish all three characters.
                // With Enter at 200 ms nothing is published, but the buffer is still cleared.
                var value = DateTime.UtcNow - lastInput <= MaxKeyInterval ? buffer.ToString() : string.Empty;
                buffer.Clear();
                if (value.Length > 0)
                {
                    _barcodeScanned.OnNext(value);
                }
            };

            window.PreviewTextInput += onTextInput;
            window.PreviewKeyDown += onKeyDown;
            window.Closed += (s, e) =>
            {
                window.PreviewTextInput -= onTextInput;
                window.PreviewKeyDown -= onKeyDown;
            };
        }
    }
}
