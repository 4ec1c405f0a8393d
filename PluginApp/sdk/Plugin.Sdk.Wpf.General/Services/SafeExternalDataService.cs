/*
 * Wraps reading and writing of order external data so that iiko failures are logged instead of
 * thrown. Writing first fetches the order again by id. Only EntityAlreadyInUseException is
 * rethrown from a write, so the caller knows the data was not stored. Reading returns null on any
 * failure.
 */
using System;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;

namespace Plugin.Sdk.Services
{
    /// <inheritdoc />
    internal sealed class SafeExternalDataService : ISafeExternalDataService
    {
        private readonly IOperationService _operationService;
        private readonly ILogger _logger;

        public SafeExternalDataService(IOperationService operationService, ILogger logger)
        {
            _operationService = operationService;
            _logger = logger;
        }

        /// <inheritdoc />
        public void SafeSetExternalData(string key, string value, IOrder order, bool isPublic, ICredentials credentials)
        {
            try
            {
                // данные пишутся в актуальную версию заказа
                var actualOrder = _operationService.GetOrderById(order.Id);
                // The order fetched again by id is passed here, not the caller's possibly stale
                // object. If the lookup by id fails, the general catch below logs it and nothing
                // is written.
                _operationService.AddOrderExternalData(key, value, isPublic, actualOrder, credentials);
            }
            catch (EntityAlreadyInUseException e)
            {
                _logger.Warning("Order {Number}:{Id} is in use, external data {Key} is not set: {Message}", order.Number, order.Id, key, e.Message);
                // Rethrown after the warning so the caller learns that the order is being edited
                // and the value was not written. Every other exception is swallowed after logging.
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set external data {Key} of order {Number}:{Id}: {Message}", key, order.Number, order.Id, e.Message);
            }
        }

        /// <inheritdoc />
        public string SafeGetExternalData(string key, IOrder order)
        {
            try
            {
                return _operationService.TryGetOrderExternalDataByKey(order, key);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to get external data {Key} of order {Number}:{Id}: {Message}", key, order.Number, order.Id, e.Message);
                // To callers, this null looks the same as a key that has no data.
                return null;
            }
        }
    }
}
