namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.Generic;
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
    /// История бонусных баллов гостя
    /// </summary>
    public class PointsHistoryViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly IOrderUserService _userService;
        private readonly IOrder _order;

        public PointsHistoryViewModel(ILogger logger, IOrderUserService userService, IOrder order, IScreen screen)
        {
            _logger = logger;
            _userService = userService;
            _order = order;
            HostScreen = screen;
            Rows = new ObservableCollection<PointsHistoryRow>();

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Записи истории бонусов, последние сверху
        /// </summary>
        [Reactive]
        public ObservableCollection<PointsHistoryRow> Rows { get; set; }

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "PointsHistoryView";
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Загрузка истории бонусов гостя заказа
        /// </summary>
        public void Load()
        {
            try
            {
                var userData = _userService.GetUserData(_order);
                var balance = (int)(userData?.Points?.Total ?? 0);
                var rows = new List<PointsHistoryRow>();
                foreach (var item in userData?.History?.Where(row => row.PointsDelta != 0).OrderByDescending(row => row.ActionDate)
                             ?? Enumerable.Empty<Clients.SailPlay.Models.HistoryRow>())
                {
                    rows.Add(new PointsHistoryRow
                    {
                        Id = rows.Count + 1,
                        DateTime = item.ActionDate.LocalDateTime,
                        Name = item.Name,
                        Action = item.Action,
                        OrderNum = item.OrderNum,
                        DeltaPoints = item.PointsDelta,
                        CurrentPointBalance = balance
                    });
                    balance -= item.PointsDelta;
                }

                Dispatcher?.Invoke(() => Rows = new ObservableCollection<PointsHistoryRow>(rows));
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
