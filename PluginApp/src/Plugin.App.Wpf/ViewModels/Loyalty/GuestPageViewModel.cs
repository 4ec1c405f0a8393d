/*
 * Base for an order's guest tabs: LoadCommand runs Load on a thread-pool task, and Load calls the
 * subclass's LoadGuestData and logs any error. Subclasses hand their results to the UI through
 * Dispatcher. They start LoadCommand at the end of their constructors, after the fields
 * LoadGuestData reads are set.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// Вкладка окна лояльности с данными гостя заказа, загружаемыми в фоне
    /// </summary>
    public abstract class GuestPageViewModel : ReactiveObject, IRoutableViewModel
    {
        protected GuestPageViewModel(ILogger logger, IOrderUserService userService, IOrder order, IScreen screen)
        {
            Logger = logger;
            UserService = userService;
            Order = order;
            HostScreen = screen;

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            // Logs failures of the command pipeline; errors inside LoadGuestData are already
            // caught and logged in Load.
            LoadCommand.ThrownExceptions.Subscribe(ex => Logger.Error(ex, ex.Message));
        }

        protected ILogger Logger { get; }
        protected IOrderUserService UserService { get; }
        protected IOrder Order { get; }

        /// <summary>
        /// Null when the host screen is not an AppRouterScreen; subclasses' Dispatcher?.Invoke
        /// calls then drop their updates.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public abstract string UrlPathSegment { get; }
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Загрузка данных вкладки
        /// </summary>
        public void Load()
        {
            try
            {
                LoadGuestData();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Загрузка данных гостя заказа для вкладки
        /// </summary>
        protected abstract void LoadGuestData();

        public IObservable<Unit> LoadObservable()
        {
            // Load runs on a worker thread, and completion is observed on the main-thread
            // scheduler.
            return Observable
                .StartAsync(() => Task.Factory.StartNew(Load), RxApp.MainThreadScheduler);
        }
    }
}
