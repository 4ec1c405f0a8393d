using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// Наблюдаемые последовательности
    /// </summary>
    public static class ObservableRunExtensions
    {
        /// <summary>
        /// Подписаться сразу (например на Execute() команды), не дожидаясь результата
        /// </summary>
        public static AsyncSubject<T> RunAsync<T>(this IObservable<T> source)
        {
            // Subscribes at once and keeps the last value. The run cannot be cancelled through
            // this call.
            return Observable.RunAsync(source, CancellationToken.None);
        }
    }
}
