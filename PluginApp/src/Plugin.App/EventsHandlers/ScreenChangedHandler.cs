/*
 * Reacts to screen changes and to navigation toward the payment screen. Every screen change
 * records the screen's runtime type name in the app cache, which PrintingEventHandler reads, and
 * opening the order edit screen strips the SailPlay discount from the current order. Before
 * payment it may open the loyalty action dialog for eligible orders, then pushes payments to the
 * loyalty service. When that request times out, the cashier can retry through a yes/no popup. Both
 * subscriptions share one composite disposable.
 */
using Autofac;
using Clients.SailPlay.Models;
using LazyCache;
using Polly;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Disposables;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Services;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработчик событий при переключении экрана
    /// </summary>
    [Precreation]
    public sealed class ScreenChangedHandler : IEventsHandler
    {
        private readonly IDisposable _subscription;
        private readonly IOperationService _operations;
        private readonly INotificationService _notificationService;
        private readonly IOrderDiscountService _orderDiscountService;
        private readonly IViewService _viewService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly ILogger _logger;
        private readonly IOrderService _orderService;

        private readonly IAppCache _appCache;

        /// <param name="operations">API методы для большинства операций с объектами iiko</param>
        /// <param name="notificationService">Предоставляет доступ к событиям технологии iiko, загружаемых извне API</param>
        /// <param name="orderDiscountService">Основные действия регулирования скидки SailPlay</param>
        /// <param name="viewService">Представление экранов выбора действий</param>
        /// <param name="configurationService">Конфигурация плагина</param>
        public ScreenChangedHandler(IOperationService operations, INotificationService notificationService,
            IOrderDiscountService orderDiscountService, IViewService viewService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService, ILogger logger, IAppCache appCache, IOrderService orderService)
        {
            _operations = operations;
            _viewService = viewService;
            _notificationService = notificationService;
            _orderDiscountService = orderDiscountService;
            _configurationService = configurationService;
            _logger = logger;
            _appCache = appCache;
            _orderService = orderService;
            _subscription = new CompositeDisposable
            {
                _notificationService.NavigatingToPaymentScreen.Subscribe(OnNavigatingToPaymentScreen),
                _notificationService.ScreenChanged.Subscribe(OnScreenChanged)
            };
        }

        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        private void OnScreenChanged(IScreen screen)
        {
            var currentScreen = screen.GetType().Name;
            // The name is stored under the shared screen key so other handlers can tell which
            // screen is active.
            _appCache.Add(Constants.IikoCurrentScreenKey, currentScreen);
            _logger.Debug("Current Screen: {0}", currentScreen);

            if (screen is IOrderEditScreen)
            {
                // TryEditCurrentOrder supplies the order and an editing operation service, which
                // DeleteDiscount needs in order to change the order.
                _operations.TryEditCurrentOrder(OnOpenOrderEditScreen);
            }
        }

        private void OnOpenOrderEditScreen((IOrder, IOperationService, IViewManager) args)
        {
            _orderDiscountService.DeleteDiscount(args.Item1, args.Item2);
        }

        /// <summary>
        /// Может ли данный заказ использоваться в программе лояльности
        /// </summary>
        private bool IsShowLoyalty(IOrder order, IOperationService os)
        {
            // The checks run in order and the first failing one returns false: a delivery order, a
            // zero or negative result sum, or an already attached customer each hide the dialog.
            if (order is IDeliveryOrder)
            {
                return false;
            }

            if (order.ResultSum <= 0)
            {
                return false;
            }

            if (order.CustomerIds.Any())
            {
                return false;
            }

            // Last gate: auto-show must be enabled in the config and the order must not already be
            // in Bill status.
            return _configurationService.Get().AutoShowLoyalty && order.Status != OrderStatus.Bill;
        }

        /// <summary>
        /// При навигации на экран оплаты
        /// </summary>
        private void OnNavigatingToPaymentScreen((IOrder, Resto.Front.Api.Data.Organization.IPointOfSale, IOperationService, IViewManager, Resto.Front.Api.OperationContexts.INavigatingToPaymentScreenOperationContext) arg)
        {
            try
            {
                if (IsShowLoyalty(arg.Item1, arg.Item3))
                {
                    // An OperationCanceledException from this dialog skips the payment update and
                    // is rethrown to the caller instead of being logged.
                    _viewService.ShowActionChoiceDialog(arg.Item4, arg.Item3, arg.Item1);
                }

                //Ретрай при ошибке от сервера
                Policy.HandleInner<TimeoutException>()
                    .WaitAndRetry(25, item => TimeSpan.FromSeconds(0), (exception, timeSpan, retryNumber, context) =>
                    {
                    })
                    .Execute(() =>
                    {
                        try
                        {
                            // The policy is set for up to 25 retries with zero wait between them,
                            // each running this body again.
                            LoyaltyService.AddOrUpdatePayments(arg.Item1, arg.Item3);
                        }
                        catch (TimeoutException)
                        {
                            // On timeout the cashier chooses: Yes rethrows the timeout for the
                            // retry policy, while No swallows it and the handler returns without
                            // the loyalty update.
                            if (arg.Item4.ShowYesNoPopup("Ошибка SAilPlay",
                                    "При расчете скидки SailPlay произошла ошибка.\n" +
                                    "Повторить расчет?"))
                            {
                                throw;
                            }
                        }
                    });
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown, while every other exception is only logged.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Освобождение ресурсов плагина
        /// </summary>
        public void Dispose()
        {
            // Releases both the navigation and the screen-changed subscriptions.
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
