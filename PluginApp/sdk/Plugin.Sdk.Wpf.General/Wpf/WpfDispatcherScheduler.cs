/*
 * Runs Rx work on a given WPF dispatcher. Immediate work is queued with BeginInvoke, delayed work
 * waits on a one-shot DispatcherTimer on the same dispatcher, and absolute times become delays.
 * Each returned handle cancels work that has not started yet.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Windows.Threading;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Планировщик Rx на диспетчере окна (RxApp.MainThreadScheduler окон плагина)
    /// </summary>
    internal sealed class WpfDispatcherScheduler : IScheduler
    {
        private readonly Dispatcher _dispatcher;

        public WpfDispatcherScheduler(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <inheritdoc />
        public DateTimeOffset Now => DateTimeOffset.Now;

        /// <inheritdoc />
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            // Returned before the action runs. Disposing it first makes the queued callback skip
            // the action; later it holds whatever the action returns.
            var disposable = new SingleAssignmentDisposable();
            _dispatcher.BeginInvoke(new Action(() =>
            {
                if (!disposable.IsDisposed)
                {
                    disposable.Disposable = action(this, state);
                }
            }));

            return disposable;
        }

        /// <inheritdoc />
        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // Normalize turns negative delays into zero, so a past due time runs as soon as the
            // dispatcher reaches it.
            var delay = Scheduler.Normalize(dueTime);
            if (delay == TimeSpan.Zero)
            {
                return Schedule(state, action);
            }

            var disposable = new SingleAssignmentDisposable();
            var timer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher) { Interval = delay };
            timer.Tick += (s, e) =>
            {
                // Stopped on the first tick so the timer fires only once.
                timer.Stop();
                if (!disposable.IsDisposed)
                {
                    disposable.Disposable = action(this, state);
                }
            };
            timer.Start();

            // Disposing stops the timer and marks the slot disposed, which also disposes whatever
            // the action already returned.
            return new CompositeDisposable(disposable, Disposable.Create(() => timer.Stop()));
        }

        /// <inheritdoc />
        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            // Example: a due time two seconds ago gives a delay of minus two seconds, which the
            // relative overload runs right away.
            return Schedule(state, dueTime - Now, action);
        }
    }
}
