namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Clients.SailPlay.Enums;
    using Clients.SailPlay.Interfaces;
    using Extensions;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// Привилегии гостя: сколько покупок осталось до получения привилегии
    /// </summary>
    public class UserPrivilegeViewModel : ReactiveObject, IRoutableViewModel
    {
        private readonly ILogger _logger;
        private readonly IOrderUserService _userService;
        private readonly IUserClient _userClient;
        private readonly IOrder _order;

        public UserPrivilegeViewModel(ILogger logger, IOrderUserService userService, IUserClient userClient, IOrder order, IScreen screen)
        {
            _logger = logger;
            _userService = userService;
            _userClient = userClient;
            _order = order;
            HostScreen = screen;
            Privileges = new ObservableCollection<UserPrivilegeItem>();

            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message));
            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Привилегии гостя
        /// </summary>
        [Reactive]
        public ObservableCollection<UserPrivilegeItem> Privileges { get; set; }

        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "UserPrivilegeView";
        public IScreen HostScreen { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        /// <summary>
        /// Загрузка привилегий гостя заказа из баланса маркетинговых акций
        /// </summary>
        public void Load()
        {
            try
            {
                var userData = _userService.GetUserData(_order);
                if (userData == null)
                {
                    return;
                }

                var balance = _userClient.GetUserActionsBalance(userData.GetUserIdParam()).Data;
                if (balance == null || balance.Status != ResponceStatus.Ok || balance.MarketingActionInfo == null)
                {
                    return;
                }

                var privileges = balance.MarketingActionInfo
                    .Where(item => item.RemainingCount.HasValue)
                    .Select(item => new UserPrivilegeItem
                    {
                        Description = item.Description ?? item.Name,
                        Count = (int)item.RemainingCount.Value,
                        CountPostfix = GetCountPostfix((int)item.RemainingCount.Value)
                    })
                    .ToList();

                Dispatcher?.Invoke(() => Privileges = new ObservableCollection<UserPrivilegeItem>(privileges));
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

        /// <summary>
        /// Форма слова для количества покупок (Покупка, Покупки, Покупок)
        /// </summary>
        private static string GetCountPostfix(int count)
        {
            var lastTwo = Math.Abs(count) % 100;
            var last = lastTwo % 10;
            if (lastTwo is < 11 or > 14)
            {
                if (last == 1)
                {
                    return "Покупка";
                }

                if (last is >= 2 and <= 4)
                {
                    return "Покупки";
                }
            }

            return "Покупок";
        }
    }
}
