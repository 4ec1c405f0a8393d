namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// История заказов гостя
    /// </summary>
    public class OrdersHistoryViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly IOrderUserService _userService;
        private readonly IOrder _order;

        public OrdersHistoryViewModel(ILogger logger, IOrderUserService userService, IOrder order, IScreen screen)
        {
            _logger = logger;
            _userService = userService;
            _order = order;
            HostScreen = screen;
            Rows = new ObservableCollection<OrderHistoryRow>();

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Заказы гостя, последние сверху
        /// </summary>
        [Reactive]
        public ObservableCollection<OrderHistoryRow> Rows { get; set; }

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "OrdersHistoryView";
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Загрузка истории заказов гостя заказа
        /// </summary>
        public void Load()
        {
            try
            {
                var userData = _userService.GetUserData(_order);
                var rows = userData?.History?
                    .Where(item => !string.IsNullOrEmpty(item.OrderNum))
                    .GroupBy(item => item.OrderNum)
                    .Select(group => group.First())
                    .OrderByDescending(item => item.ActionDate)
                    .Select((item, index) => new OrderHistoryRow
                    {
                        Id = index + 1,
                        DateTime = item.ActionDate,
                        OrderNum = item.OrderNum,
                        OrderPrice = item.Price.ToString("0.00")
                    })
                    .ToList();

                Dispatcher?.Invoke(() => Rows = new ObservableCollection<OrderHistoryRow>(rows ?? Enumerable.Empty<OrderHistoryRow>()));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> LoadObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(Load), RxApp.MainThreadScheduler);
        }
    }
}
