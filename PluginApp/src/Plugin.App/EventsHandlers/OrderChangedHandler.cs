/*
 * Holds the services used to react to order changes and two helpers that render an order's guest
 * and payments as one line of text for logs. Both helpers catch their own exceptions and return a
 * short message instead, so building a log line does not throw. Dispose releases _subscription,
 * which the constructor sets to an empty CompositeDisposable.
 */
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработчик изменений заказа
    /// </summary>
    [Precreation]
    public sealed class OrderChangedHandler : IEventsHandler
    {

        #region Fields

        /// <summary>
        /// Объект по которому можно отписаться
        /// </summary>
        private readonly IDisposable _subscription;

        /// <summary>
        /// Предоставляет информацию об обновлении информации от iiko
        /// </summary>
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Предоставляет информацию о процессе заказа
        /// </summary>
        private readonly IOperationService _operationService;

        private readonly ILogger _logger;
        private readonly ICredentials _credentials;
        private readonly ISafeExternalDataService _externalDataService;
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public OrderChangedHandler(
            INotificationService notificationService,
            IOperationService operationService,
            ILogger logger,
            ISafeExternalDataService externalDataService,
            ICredentials credentials)
        {
            _notificationService = notificationService;
            _operationService = operationService;
            _credentials = credentials;
            _logger = logger;
            _externalDataService = externalDataService;

            // Starts as an empty composite, so Dispose has something to release.
            _subscription = new CompositeDisposable();
        }

        #endregion

        #region Template Methods

        /// <summary>
        /// Логирование изменений в заказах
        /// </summary>
        /// <param name="order">Заказ</param>
        private void LogChanges(IOrder order)
        {
            
        }

        #endregion


        #region Dispose

        /// <summary>
        /// Отписка от событий
        /// </summary>
        public void Dispose()
        {

            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Describes only the first customer on the order as "name main-phone card". An order with
        /// no customers makes FirstOrDefault return Guid.Empty, which gives the no-guest text. A
        /// client without a main phone leaves that part empty.
        /// </summary>
        private string GetClientInfo(IOrder order)
        {
            try
            {
                var clientId = order.CustomerIds.FirstOrDefault();
                if (clientId == Guid.Empty)
                    return $"order have no guest";
                // The inner try separates a customer id that no longer resolves to a client from
                // any other failure. Other failures fall through to the outer catch and come back
                // as "error: " plus the exception message.
                try
                {
                    var client = _operationService.GetClientById(clientId);
                    return $"{client.Name} {client.Phones.FirstOrDefault(x => x.IsMain)?.Value} {client.CardNumber}";
                }
                catch (EntityNotFoundException)
                {
                    return "cant find client by id";
                }
            }
            catch (Exception ex)
            {
                return $"error: {ex.Message}";
            }
        }

        /// <summary>
        /// Joins every payment into one string. Two payments give " Name: A, Sum: 100, Status: S1,
        /// Name: B, Sum: 50, Status: S2," and the trailing comma is then removed. A status with no
        /// matching PaymentStatus name prints as empty.
        /// </summary>
        private string GetPaymentsInfo(IOrder order)
        {
            try
            {
                var payments = string.Empty;
                foreach (var payment in order.Payments)
                {
                    payments += $" Name: {payment.Type.Name}, Sum: {payment.Sum}, Status: {Enum.GetName(typeof(PaymentStatus), payment.Status)},";
                }
                // An empty string means the loop added nothing, because the order has no payments.
                if (string.IsNullOrEmpty(payments))
                    return "order have no payments";
                return payments.Remove(payments.Length - 1);
            }
            catch (Exception ex)
            {
                return $"error: {ex.Message}";
            }
        }
    }
}
