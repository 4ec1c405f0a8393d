/*
 * Links SailPlay loyalty users with iiko clients on an order. Phone and card are read from the
 * order's first customer, and GetUserData uses them to fetch SailPlay user data, card first.
 * AddUser finds or creates the matching iiko client, aligns its name and e-mail with the SailPlay
 * data, adds the tag comment product and then attaches the client through AddGuestToOrder, which
 * for an order with child orders attaches it to each child instead. DeleteUser removes the first
 * customer from the order. Most public methods re-read the order by Id first and work on that
 * fresh instance.
 */
namespace Plugin.App.Services.IikoFront
{
    using System;
    using System.Linq;
    using Clients.SailPlay.Models;
    using Extensions;
    using Interfaces;
    using LazyCache;
    using Models;
    using Plugin.App.Interfaces;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Interfaces;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Brd;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;
    using Resto.Front.Api.Extensions;
    using ILogger = Serilog.ILogger;

    /// <inheritdoc />
    public sealed class OrderUserService : IOrderUserService
    {
        private readonly ILogger _logger;
        private readonly IAppCache _appCache;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _userSailPlayService;
        private readonly IOrderProductCommentService _orderProductCommentService;
        private readonly ILocalCacheService _localCacheService;
        private readonly ISafeExternalDataService _safeExternalDataService;
        /// <summary>
        /// Employee credentials passed to every iiko call in this class that takes credentials.
        /// </summary>
        private readonly ICredentials _credentials;

        /// <summary>
        /// Конструктор сервиса работы с пользователями в контексте заказа
        /// </summary>
        /// <param name="logger">Логгер</param>
        /// <param name="appCache">Сервис кеширования запросов к sailplay</param>
        /// <param name="operationService">Сервис взамодействия с Iiko</param>
        /// <param name="userSailPlayService">Сервис управления клиентами в SailPlay</param>
        /// <param name="orderProductCommentService">Сервис работы с комментариями в позициях заказа</param>
        /// <param name="credentials">Credentials</param>
        /// <param name="localCacheService">Сервис локального кеширования</param>
        /// <param name="safeExternalDataService">Сервис безопасной работы с внешними данными заказа</param>
        public OrderUserService(
            ILogger logger,
            IAppCache appCache,
            IOperationService operationService,
            ISailPlayUserService userSailPlayService,
            IOrderProductCommentService orderProductCommentService,
            ICredentials credentials,
            ILocalCacheService localCacheService,
            ISafeExternalDataService safeExternalDataService)
        {
            _logger = logger;
            _localCacheService = localCacheService;
            _appCache = appCache;
            _safeExternalDataService = safeExternalDataService;
            _operationService = operationService;
            _userSailPlayService = userSailPlayService;
            _orderProductCommentService = orderProductCommentService;
            _credentials = credentials;
        }

        /// <inheritdoc />
        public string GetUserPhone(IOrder order)
        {
            // The first customer id stands for the order's user; a default Guid means no customer
            // and gives null.
            order = _operationService.TryGetOrderById(order.Id);
            var userId = order.CustomerIds.FirstOrDefault();
            if (userId == default)
            {
                return null;
            }

            var user = _operationService.GetClientById(userId);
            // Only the phone marked main is returned; a client without one yields null.
            return user.Phones.FirstOrDefault(item => item.IsMain)?.Value;
        }

        /// <inheritdoc />
        public string GetUserCard(IOrder order)
        {
            order = _operationService.TryGetOrderById(order.Id);
            var userId = order.CustomerIds.FirstOrDefault();
            if (userId == default)
            {
                return null;
            }

            return _operationService.GetClientById(userId).CardNumber;
        }

        /// <inheritdoc />
        public UserData GetUserData(IOrder order, bool forceRefreshCache = false)
        {
            var phone = GetUserPhone(order);
            var card  = GetUserCard(order);

            // Key built from phone and card, e.g. phone P with no card gives "OrderUserService P
            // ".
            var key = $"OrderUserService {phone} {card}";

            // Removing the key first makes the factory below run on every call, so each call asks
            // SailPlay again.
            _appCache.Remove(key);

            return _appCache.GetOrAdd(key, entry =>
            {
                // Кеш и без UserData будет делать запросы каждую секунду, так что костыль
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(0);
                // Card wins over phone: with a card the phone is never tried, even when the card
                // lookup returns null. A null result keeps the zero expiry set above, so it is not
                // kept; a found user stays for 120 seconds.
                if (!string.IsNullOrWhiteSpace(card))
                {
                    var userData = _userSailPlayService.GetUserData(card);

                    if (userData != null)
                    {
                        entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    }

                    return userData;
                }

                // Phone lookup runs only when the order's client has no card.
                if (!string.IsNullOrWhiteSpace(phone))
                {
                    var userData = _userSailPlayService.GetUserDataByPhone(phone);

                    if (userData != null)
                    {
                        entry.AbsoluteExpiration = DateTimeOffset.Now.AddSeconds(120);
                    }

                    return userData;
                }

                // With neither card nor phone there is nothing to look up, so the result is null.
                return null;
            });
        }

        /// <inheritdoc />
        public void AddUser(
            IOrder order,
            UserData userData,
            IOperationService operationService)
        {
            try
            {
                // The existing iiko client is looked up first; null means a new one is created
                // below.
                var iikoClient = GetIIkoClient(userData, operationService);

                order = _operationService.TryGetOrderById(order.Id);

                // Display name: FirstName, plus a space and MiddleName when both are set, e.g. "A"
                // and "B" give "A B"; without FirstName the fixed default stays even if MiddleName
                // is set.
                string name = "Без имени";
                if (!string.IsNullOrEmpty(userData.FirstName))
                {
                    name = userData.FirstName;
                    if (!string.IsNullOrEmpty(userData.MiddleName))
                    {
                        name = userData.FirstName + " " + userData.MiddleName;
                    }
                }

                if (iikoClient == null)
                {
                    // New client gets a fresh Guid, a main phone only when the SailPlay phone is
                    // not null, and OriginUserId, the value GetIIkoClient later searches by.
                    iikoClient = operationService.CreateClient(
                        Guid.NewGuid(),
                        name,
                        userData.Phone == null
                                 ? null
                                 : new System.Collections.Generic.List<PhoneDto>
                                 {
                                     new PhoneDto { IsMain = true, PhoneValue = userData.Phone }
                                 },
                        userData.OriginUserId,
                        DateTime.Now,
                        _credentials);
                }
                else if (!iikoClient.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    // Names are compared case-insensitively, so a case-only difference is left
                    // alone; after a rename the client is fetched again so later steps see the new
                    // name.
                    operationService.ChangeClientName(name, iikoClient, _credentials);
                    iikoClient = GetIIkoClient(userData, operationService);
                }

                // E-mail is replaced only when SailPlay has one that no client e-mail equals
                // exactly (case-sensitive); the new list holds just that address as main.
                if (!string.IsNullOrEmpty(userData.Email)
                    && !iikoClient.Emails.Any(x => x.Value.Equals(userData.Email)))
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(userData.Email))
                        {
                            operationService.ChangeClientEmails(
                                new System.Collections.Generic.List<EmailDto>
                                {
                                    new EmailDto {IsMain = true, EmailValue = userData.Email}
                                }, iikoClient, _credentials);
                            iikoClient = GetIIkoClient(userData, operationService);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A failed e-mail change is logged and not rethrown, so the guest is still
                        // attached; the client is re-read either way.
                        _logger.Error("Failed to add guest email: {ErrorMessage}", exception);
                        iikoClient = GetIIkoClient(userData, operationService);
                    }
                }
                
                // The tag comment product is added before the client is attached; it reads
                // userData directly and swallows its own errors.
                _orderProductCommentService.AddCommentedProductToOrder(operationService, order, userData);
                AddGuestToOrder(order, iikoClient, operationService);
            }
            // Выводим ошибку на экран и выкидываем ее выше для журнала ошибок
            catch (Exception)
            {
                operationService.AddErrorMessage("Не удалось добавить клиента к заказу");
                throw;
            }
        }

        /// <summary>
        /// Добаляет гостя к заказу с учетом 'родительского'
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="client">Клиент iiko</param>
        /// <param name="operationService">Сервис iiko</param>
        public void AddGuestToOrder(IOrder order, IClient client, IOperationService operationService = null)
        {
            try
            {
                // Falls back to the injected service when the caller passes none.
                operationService ??= _operationService;

                // GetParentId is given the external-data and local-cache services; the parent
                // SailPlayOrder is then read from the local cache under "order".
                var parentOrderId = order.GetParentId(_safeExternalDataService, _localCacheService);

                var parent = parentOrderId.HasValue
                                 ? _localCacheService.Get<SailPlayOrder>("order", parentOrderId.Value)
                                 : default;

                // Если заказ не составной или/или он дочерний
                if (parent == null || !parent.ChildOrderIds.Any())
                {
                    // No parent record, or one without children: the client goes onto this order
                    // only.
                    SafeAddClientToOrder(operationService, order, client, _credentials);
                }
                else
                {
                    // Order with children: the guest id is recorded on the parent record and the
                    // client is added to each child rather than the passed order; each child also
                    // gets the parent id written under the shared external-data key.
                    parent.CheckInGuest = client.Id;

                    foreach (var childId in parent?.ChildOrderIds)
                    {
                        var childOrder = operationService.GetOrderById(childId);
                        SafeAddClientToOrder(operationService, childOrder, client, _credentials);
                        _safeExternalDataService.SafeSetExternalData(OrderExtensions._extDataKey, parent.ParentOrderId.ToString(), childOrder, false, _credentials);
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged at Information level and rethrown, so callers such as AddUser still see
                // the failure.
                _logger?.Information(exception, "{0}", exception.Message);
                throw;
            }
        }

        /// <summary>
        /// Безопасно добавляет гостя к заказу
        /// </summary>
        /// <param name="os">Сервис работы с iiko</param>
        /// <param name="order">Заказ</param>
        /// <param name="client">Клиент iiko</param>
        /// <param name="credentials">Учетные данные сотрудника</param>
        private void SafeAddClientToOrder(IOperationService os, IOrder order, IClient client, ICredentials credentials)
        {
            try
            {
                os.AddClientToOrder(order, client, credentials);
            }
            catch (EntityAlreadyInUseException)
            {
                // When the order is already in use, the add is retried through
                // TryEditCurrentOrder, using the service and order it hands to the callback; any
                // other exception propagates.
                _operationService.TryEditCurrentOrder(
                    args =>
                    {
                        args.operationService.AddClientToOrder(args.order, client, credentials);
                    });
            }
        }

        /// <inheritdoc />
        public void DeleteUser(IOrder order, IOperationService operationService)
        {
            order = _operationService.TryGetOrderById(order.Id);
            // No customer on the order means there is nothing to remove.
            var userId = order.CustomerIds.FirstOrDefault();
            if (userId == default)
            {
                return;
            }

            var iikoClient = _operationService.TryGetClientById(userId);

            // The removal works on a freshly read order instance.
            order = _operationService.TryGetOrderById(order.Id);

            operationService.RemoveOrderClient(order, iikoClient, _credentials);
        }

        /// <summary>
        /// Получает клиента из iiko
        /// </summary>
        /// <param name="userData">Данные клиента SailPlay</param>
        /// <param name="operationService">Сервис операций Iiko</param>
        /// <returns>Данные клиента Iiko. Если не найдено - вернет null.</returns>
        private IClient GetIIkoClient(UserData userData, IOperationService operationService)
        {
            // Without an OriginUserId the client is looked up by phone; otherwise a search by
            // OriginUserId takes the first hit, null when nothing matches.
            if (string.IsNullOrWhiteSpace(userData.OriginUserId))
            {
                return operationService.TryGetClientByPhone(userData.Phone, _credentials);
            }

            return operationService.SearchClients(userData.OriginUserId, _credentials).FirstOrDefault();
        }
    }
}
