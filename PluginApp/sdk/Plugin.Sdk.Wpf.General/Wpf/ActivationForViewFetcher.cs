/*
 * Tells ReactiveUI when a WPF view is active. FrameworkElement types claim views with affinity 10,
 * and their activation follows the Loaded and Unloaded events, starting from the element's current
 * IsLoaded value.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Представление WPF активно, пока оно загружено (Loaded/Unloaded)
    /// </summary>
    internal sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        /// <inheritdoc />
        public int GetAffinityForView(Type view) =>
            typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        /// <inheritdoc />
        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (!(view is FrameworkElement element))
            {
                // A view that is not a FrameworkElement reports a single false and never becomes
                // active.
                return Observable.Return(false);
            }

            var loaded = Observable
                .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h)
                .Select(_ => true);
            var unloaded = Observable
                .FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h)
                .Select(_ => false);

            // StartWith covers an element that was already loaded before the subscription.
            // DistinctUntilChanged drops repeats, so Loaded, Loaded, Unloaded gives true, false.
            return loaded
                .Merge(unloaded)
                .StartWith(element.IsLoaded)
                .DistinctUntilChanged();
        }
    }
}
