/*
 * Shows a modal notification window and blocks the caller until it closes. It runs on the current
 * thread if that thread already has a WPF dispatcher, and on a new STA thread otherwise.
 */
using System.Threading;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Views;

namespace Plugin.Sdk.Wpf.Services
{
    /// <inheritdoc />
    internal sealed class DialogService : IDialogService
    {
        /// <inheritdoc />
        public void ShowNotification(string title, string message, string btnMessage)
        {
            // из потока окна плагина - окно поверх него; из другого потока - в своем STA потоке
            if (Dispatcher.FromThread(Thread.CurrentThread) != null)
            {
                new NotificationWindow(title, message, btnMessage).ShowDialog();
                return;
            }

            var thread = new Thread(() =>
            {
                new NotificationWindow(title, message, btnMessage).ShowDialog();
                // Shuts down the dispatcher that the window created on this temporary thread
                // before the thread exits.
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Join makes this branch block just like ShowDialog does in the branch above.
            thread.Join();
        }
    }
}
