/*
 * Changes the progress bar message only while the given CompositeDisposable is non-null and not
 * disposed. Any exception from the view manager is logged instead of being thrown to the caller.
 */
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.Extensions
{
    public static class ViewManagerExtensions
    {
        public static void SafeChangeProgressBarMessage(this IViewManager viewManager, string message, CompositeDisposable disposables, ILogger logger)
        {
            try
            {
                if (disposables != null && !disposables.IsDisposed)
                {
                    viewManager.ChangeProgressBarMessage(message);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Обращение к ViewManager выдало ошибку {ErrorMessage}", ex.Message);
            }
        }
    }
}
