/*
 * Listens for storned orders and asks the loyalty service to delete the matching order from the
 * loyalty program. The subscription is made in the constructor and held in a composite disposable
 * until Dispose. The loyalty service is resolved from the plugin container each time it is used
 * rather than injected. Any exception from the deletion is logged and swallowed, so a failure
 * never propagates back into the notification stream.
 */
using Autofac;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Serilog;
using System;
using System.Reactive.Disposables;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.App.Interfaces;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Удаление заказа из лояльности при стороне заказа
    /// </summary>
    [Precreation]
    public sealed class OrderStornedHandler : IEventsHandler
    {
        private readonly IDisposable _subscription;
        private readonly INotificationService _notificationService;
        private readonly ILogger _logger;

        /// <param name="notificationService">Предоставляет доступ к событиям технологии iiko, загружаемых извне API</param>
        public OrderStornedHandler(INotificationService notificationService, ILogger logger)
        {
            _notificationService = notificationService;
            _logger = logger;
            _subscription = new CompositeDisposable
            {
                _notificationService.OrderStorned.Subscribe(OnOrderStorned) 
            };
        }

        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        /// <summary>
        /// Происходит при отмене заказа
        /// </summary>
        private void OnOrderStorned((IOrder, Guid, IUser) arg)
        {
            try
            {
                // Only the order (Item1) is used; the Guid and user in the event tuple are
                // ignored.
                LoyaltyService.DeleteOrder(arg.Item1);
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
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
