/*
 * Connects restaurant orders to the SailPlay loyalty service: it requests a calc for an order to
 * get discounts and the maximum point write-off, stores the points chosen for an order in memory,
 * rewrites the order's bonus payment and discounts, checks promocodes, and sends or deletes
 * purchases. Orders split from a parent are handled as one purchase: the parent's "order" record
 * in the local cache supplies the child order ids, the full product cart and the SailPlay order
 * number, and coupons, attributes and points are gathered from all children. Calc results are
 * cached under a key built from order id, user phone, card, full sum and coupons, so changing any
 * of these forces a new request. AddOrUpdatePayments relies on GetCalc succeeding and on points
 * stored earlier by AddProvisionalPoints.
 */
using Clients.SailPlay;
using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Clients.SailPlay.ResponceContent;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using LazyCache;
using Plugin.App.Extensions;
using Plugin.App.Extensions.SailPlay;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;
using RestSharp;
using Serilog;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ICredentials = Resto.Front.Api.Data.Security.ICredentials;

namespace Plugin.App.Services.SailPlay
{
    /// <summary>
    /// Сервис для работы с лояльностью SailPlay
    /// </summary>
    public sealed class LoyaltySailPlayService : ILoyaltySailPlayService
    {
        #region Private members

        private readonly ILogger _logger;
        /// <summary>
        /// Holds calc responses and provisional points, and also serves as the monitor object for
        /// the locks around provisional-point and calc-cache access.
        /// </summary>
        private readonly IAppCache _appCache;
        private readonly ICredentials _credentials;
        private readonly IPromocodeClient _promocodeClient;
        private readonly IOrderPaymentService _paymentService;
        private readonly IOrderUserService _orderUserService;
        /// <summary>
        /// Injected service used for reads; AddOrUpdatePayments and UpdatePoints receive their own
        /// operationService argument for edits.
        /// </summary>
        private readonly IOperationService _operationService;
        private readonly IPurchaseClient _purchaseClient;
        private readonly ISailPlayAttributesService _attributesService;
        private readonly IOrderCouponService _orderCouponService;
        private readonly IOrderDiscountService _orderDiscountService;
        /// <summary>
        /// Entries here are addressed by a section name and an order id: "order" holds split-parent
        /// records and "ProvisionalPoints" holds per-order point amounts.
        /// </summary>
        private readonly ILocalCacheService _localCache;
        private readonly ISafeExternalDataService _safeExternalDataService;

        public LoyaltySailPlayService(
            ILogger logger,
            IAppCache appCache,
            ICredentials credentials,
            IPromocodeClient promocodeClient,
            IOrderPaymentService paymentService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IPurchaseClient purchaseClient,
            ISailPlayAttributesService attributesService,
            IOrderCouponService orderCouponService,
            IOrderDiscountService orderDiscountService,
            ILocalCacheService localCacheService,
            ISafeExternalDataService safeExternalDataService)
        {
            _logger = logger;
            _appCache = appCache;
            _credentials = credentials;
            _promocodeClient = promocodeClient;
            _paymentService = paymentService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _purchaseClient = purchaseClient;
            _attributesService = attributesService;
            _orderCouponService = orderCouponService;
            _orderDiscountService = orderDiscountService;
            _localCache = localCacheService;
            _safeExternalDataService = safeExternalDataService;
        }

        #endregion
        #region Public members        
        /// <summary>
        /// Добавить или обновить бонусный платеж
        /// </summary>
        public void AddOrUpdatePayments(IOrder order, IOperationService operationService)
        {
            // A null calc (order not found or request failed) is turned into a TimeoutException
            // before any payment or discount is touched.
            var calcResponse = GetCalc(order) ?? throw new TimeoutException();
            var sailPlayDiscount = _orderDiscountService.GetSailPlayDiscount(order, calcResponse);
            // Reads the amount stored by AddProvisionalPoints; when nothing is stored under the
            // current key the result is 0, and UpdatePoints then only removes an existing bonus
            // payment.
            var points = GetProvisionalPoints(order);
            _logger.Information("Sum of points for substitution in receipt: {Points}", points);
            // The bonus payment is rewritten before the SailPlay discount is applied, both using
            // the same calc response taken above.
            UpdatePoints(order, points, operationService);
            _orderDiscountService.UpdateDiscount(order, calcResponse.Cart, sailPlayDiscount, operationService);
            LogHelper.LogAppliedDiscounts(
                _logger,
                _operationService,
                _orderDiscountService,
                _paymentService,
                order,
                sailPlayDiscount,
                points);
        }

        /// <summary>
        /// Учесть баллы в чеке
        /// </summary>
        public void AddProvisionalPoints(
            decimal points,
            IOrder order,
            bool isSplit = false)
        {
            // Locks on the shared cache so storing points cannot interleave with
            // GetProvisionalPoints or ClearProvisionalPoints for the same key.
            lock (_appCache)
            {
                // GetPointsMax goes through GetCalc, so on a cache miss a network request runs
                // while the lock is held.
                var maxPoints = GetPointsMax(order);
                var cacheKey = GetProvisionalPointsCacheKey(order);
                // With isSplit true the amount is neither capped nor distributed; it is stored as
                // given for this one order.
                if (!isSplit)
                {
                    // Caps the amount at the SailPlay maximum: asking for 500 points when the
                    // maximum is 300 stores 300.
                    points = points > maxPoints ? maxPoints : points;
                    var parentId = GetParentId(order);
                    // For a child of a split parent with a record, the capped points are divided
                    // among all child orders and each share is stored under that child's id and
                    // cache key; the method returns without storing anything under this order's
                    // own key.
                    if (parentId != null && _localCache.Get<SailPlayOrder>("order", parentId.Value) is { } ordersData)
                    {
                        var orders = _operationService.GetOrders()
                            .Where(entity => ordersData.ChildOrderIds.Contains(entity.Id)).ToList();
                        foreach (var value in orders.GetPointToOrders(points))
                        {
                            _localCache.Insert(
                                "ProvisionalPoints",
                                value.Value,
                                value.Key);
                            _appCache.Add(
                                GetProvisionalPointsCacheKey(orders.FirstOrDefault(entity => entity.Id.Equals(value.Key))),
                                value.Value);
                        }

                        return;
                    }
                }

                // When the order has to be split before payment, the amount is also kept in the
                // local cache by order id so GetParentProvisionalPoints can read it after the
                // split.
                if (_operationService.NeedToSplitOrderBeforePayment(order).CheckSplitRequiredResult > 0)
                {
                    _localCache.Insert("ProvisionalPoints", points, order.Id);
                }

                // The cache key includes the order's full sum and first customer id, so after
                // either changes, GetProvisionalPoints looks under a new key and finds nothing.
                _appCache.Add(cacheKey, points);
            }
        }

        public decimal GetParentProvisionalPoints(Guid orderId)
        {
            // Returns the amount stored under "ProvisionalPoints" for this id by
            // AddProvisionalPoints.
            return _localCache.Get<decimal>("ProvisionalPoints", orderId);
        }

        /// <summary>
        /// Получить учитуемые в чеке баллы
        /// </summary>
        public decimal GetProvisionalPoints(IOrder order)
        {
            lock (_appCache)
            {
                // The key is rebuilt from the order's current state, so a value stored before the
                // sum or customer changed is not found.
                return _appCache.Get<decimal>(this.GetProvisionalPointsCacheKey(order));
            }
        }

        /// <summary>
        /// Сбросить учитываемые в чеке баллы
        /// </summary>
        public void ClearProvisionalPoints(IOrder order)
        {
            lock (_appCache)
            {
                _appCache.Remove(GetProvisionalPointsCacheKey(order));
            }
        }

        /// <summary>
        /// Получить список подарков по промокоду
        /// </summary>
        public List<PreferenceItem> GetPreference(KeyValuePair<UserIdParam, object> userIdParam)
        {
            // Only the user identifier is passed; the second search argument is null.
            var response = _promocodeClient.GetPromocodesForUser(userIdParam, null);
            if (response is { } &&
                response.StatusCode.Equals(HttpStatusCode.OK) &&
                response.Data is { } &&
                response.Data.Status.Equals(ResponceStatus.Ok))
            {
                // Collects every marketing action offered by any of the user's promocodes.
                var marketingActionList = response.Data.Promocodes
                    .Where(q => q.PossibleMarketingAction.Any())
                    .SelectMany(s => s.PossibleMarketingAction)
                    .ToList();
                // Each result pairs a marketing action with the number of a promocode that offers
                // it, so the caller knows which code to apply for that gift.
                var preferences = response.Data.Promocodes.SelectMany(s => marketingActionList
                    .Where(q => s.PossibleMarketingAction.Contains(q))
                    .Select(p => new PreferenceItem
                    {
                        Name = p.Name,
                        Alias = p.Alias,
                        Description = p.Description,
                        Id = p.Id,
                        PromoCode = s.Number
                    })).ToList();

                _logger.Information($"{nameof(this.GetPreference)} from {userIdParam.Key} {userIdParam.Value}:\r\n{preferences.ToJson(Formatting.Indented)}");

                return preferences;
            }

            // Null, rather than an empty list, signals a failed request, a non-200 HTTP status or
            // a non-Ok SailPlay status.
            return null;
        }

        /// <summary>
        /// Очистить кэш значении рассчета заказа
        /// </summary>
        public void ClearCalcCache(IOrder order)
        {
            lock (_appCache)
            {
                // Dropping the entry makes the next GetCalc for this order send a fresh request.
                _appCache?.Remove(GetCalcCacheKey(order));
            }
            _logger.Information("Calc query info for order №{Number} was intentionally cleared from cache", order.Number);
        }

        /// <summary>
        /// Null means the order is not a child of a split parent; a value is the parent id used to
        /// look up the "order" record.
        /// </summary>
        private Guid? GetParentId(IOrder order) =>
            order.GetParentId(_safeExternalDataService, _localCache);

        /// <summary>
        /// Получить параметры заказа для отправки в SailPlay
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <returns>Параметры заказа</returns>
        public Dictionary<CalcParam, object> GetCalcParameters(IOrder order)
        {
            var parentId = GetParentId(order);
            var calcParameters = new Dictionary<CalcParam, object>();
            if (parentId != null)
            {
                // A child of a split order is calculated from the parent's record, not from its
                // own items.
                var splitOrderData = _localCache.Get<SailPlayOrder>("order", parentId.Value);
                if (splitOrderData is null)
                {
                    // Without the parent's record the dictionary stays empty, with no cart,
                    // coupons or attributes.
                    return calcParameters;
                }

                var listOrder = _operationService.GetOrders()
                    .Where(o => splitOrderData.ChildOrderIds.Contains(o.Id))
                    .ToList();

                // The cart comes from the parent's stored products so the calc covers the whole
                // original order, while coupons are merged from all child orders.
                calcParameters.Add(CalcParam.Cart, splitOrderData.Products);
                calcParameters.Add(CalcParam.Promocodes, listOrder.SelectMany(o => _orderCouponService.GetCoupons(o))
                    .ToArray());
                calcParameters.Add(CalcParam.Attrs, _attributesService.GetClosedOrderAttributes(listOrder));
            }
            else
            {
                calcParameters.Add(CalcParam.Cart, order.Items.GetCart());
                calcParameters.Add(CalcParam.Promocodes, _orderCouponService.GetCoupons(order).ToArray());
                calcParameters.Add(CalcParam.Attrs, _attributesService.GetOrderAttributes(order));
            }

            // Every calc request, split or not, carries TestRequest set to 1.
            calcParameters.Add(CalcParam.TestRequest, 1);

            return calcParameters;
        }

        /// <summary>
        /// Получить информацию о заказе
        /// </summary>
        public CalcData GetCalc(IOrder order, int? requestTimeout = null)
        {
            var parentId = GetParentId(order);
            // Reloads the order so the cache key and parameters reflect its current state; an
            // order that no longer exists yields null.
            order = _operationService.TryGetOrderById(order.Id);
            if (order == null)
            {
                return null;
            }

            var key = GetCalcCacheKey(order);
            // GetOrAdd runs the factory only when the key is missing, so repeated calls within the
            // expiry reuse one response.
            return _appCache.GetOrAdd(key, entry =>
            {
                var parameters = GetCalcParameters(order);
                var phone = _orderUserService.GetUserPhone(order);
                var card = _orderUserService.GetUserCard(order);
                // The card takes precedence over the phone; with neither, the request carries no
                // user identifier.
                if (!string.IsNullOrWhiteSpace(card))
                {
                    parameters.Add(CalcParam.OriginUserId, card);
                }
                else if (!string.IsNullOrWhiteSpace(phone))
                {
                    parameters.Add(CalcParam.UserPhone, phone);
                }

                var response = _purchaseClient.Calc(parameters, timeout: requestTimeout).Data;
                if (response is { } && response.Status == ResponceStatus.Ok)
                {
                    // A successful response stays cached for one minute.
                    entry.AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(1);
                    _logger.Information(
                        "Calc data for order {OrderNumber}:{OrderId} was added to cache with key {CacheKey}",
                        order.Number,
                        order.Id,
                        key);

                    return response;
                }

                // A failed response expires at once, so the next call sends another request
                // instead of reusing null.
                entry.AbsoluteExpiration = DateTimeOffset.Now.AddMilliseconds(0);
                return null;
            });
        }

        /// <summary>
        /// Получить максимум бонусов к списанию
        /// </summary>
        public decimal GetPointsMax(IOrder order)
        {
            var calcResult = GetCalc(order);
            // Returns 0 when the calc fails or the response has no cart.
            return calcResult == null ? 0 : (calcResult.Cart?.TotalDiscountPointsMaxForUser ?? 0);
        }

        /// <summary>
        /// Проверить промокод
        /// </summary>
        /// <param name="promocode">Код промокода</param>
        /// <returns>Результат проверки промокода</returns>
        public PromocodeStatus CheckPromocode(string promocode, string phone = null)
        {
            // The phone may be null, in which case the user pair carries a null value.
            var response = _promocodeClient.SearchPromocode(promocode, new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, phone));
            // RestSharp reports status code 0 when no HTTP response arrived, which is treated the
            // same as a missing promocode.
            if (response is null || response.StatusCode == 0)
            {
                return PromocodeStatus.NotFound;
            }

            var data = response.Data;
            if (data is null || data.Status != ResponceStatus.Ok)
            {
                return PromocodeStatus.NotFound;
            }

            // The code must match one of the returned promocodes ignoring case, since the search
            // may return other codes too.
            var promocodeItem = data.Promocodes.FirstOrDefault(item =>
          item.Number.Equals(promocode, StringComparison.OrdinalIgnoreCase));

            if (promocodeItem is null)
            {
                return PromocodeStatus.NotFound;
            }

            // A found code that cannot be applied is NotAvailable, as distinct from NotFound.
            return promocodeItem.CanBeApplied ?
                          PromocodeStatus.Ok :
                          PromocodeStatus.NotAvailable;
        }

        /// <summary>
        /// Удалить заказ из SailPlay
        /// </summary>
        /// <param name="order">Заказ для удаления</param>
        /// <returns>Результат удаления заказа</returns>
        public DeletedPurchaseResponceContent DeleteOrder(IOrder order)
        {
            // The number comes from OrderNumSailPlayHelper, the same source SendOrder uses for
            // orders that are not split.
            var response = _purchaseClient.DeletePurchase(OrderNumSailPlayHelper.GetOrderNum(order));
            return response?.Data;
        }

        /// <summary>
        /// Отправить заказ в SailPlay
        /// </summary>
        /// <param name="order">Заказ для отправки в SailPlay</param>
        /// <returns>Результат отправки заказа</returns>
        public PurchaseResponceContent SendOrder(IOrder order)
        {
            var purchaseParam = new Dictionary<CreatePurchaseParam, object>();
            KeyValuePair<UserIdParam, object> userIdPair;
            string userPhone = null;
            string userCard = null;
            var parentId = GetParentId(order);
            if (parentId == null)
            {
                // Reloads the order; if it no longer exists, nothing is sent and null is returned.
                order = _operationService.TryGetOrderById(order.Id);
                if (order == null)
                {
                    return null;
                }

                // The cast truncates, so 12.7 points in the payment are sent as 12.
                purchaseParam.Add(CreatePurchaseParam.DiscountPointsWriteoff, (int)_paymentService.GetPointsCount(order));
                purchaseParam.Add(CreatePurchaseParam.OrderNum, OrderNumSailPlayHelper.GetOrderNum(order));
                purchaseParam.Add(CreatePurchaseParam.Promocodes, _orderCouponService.GetCoupons(order).ToArray());
                purchaseParam.Add(CreatePurchaseParam.Cart, order.Items.GetCart());
                purchaseParam.Add(CreatePurchaseParam.Attrs, _attributesService.GetOrderAttributes(order));
                userPhone = _orderUserService.GetUserPhone(order);
                userCard = _orderUserService.GetUserCard(order);
            }
            else
            {
                var splitOrderData = _localCache.Get<SailPlayOrder>("order", parentId.Value);
                if (splitOrderData is null)
                {
                    return null;
                }

                var listOrder = _operationService.GetOrders()
                    .Where(o => splitOrderData.ChildOrderIds.Contains(o.Id))
                    .ToList();

                // Nothing is sent until every child order is Closed; each earlier call returns
                // null.
                if (listOrder.Any(o => o.Status != OrderStatus.Closed))
                {
                    return null;
                }

                // Each child's points are truncated before summing: 10.5 and 20.7 give 10 + 20 =
                // 30.
                purchaseParam.Add(CreatePurchaseParam.DiscountPointsWriteoff, listOrder.Sum(o => (int)_paymentService.GetPointsCount(o)));
                // The split purchase uses the SailPlay number stored in the parent's record, not a
                // number derived from a child order.
                purchaseParam.Add(CreatePurchaseParam.OrderNum, splitOrderData.SailPlayOrderNumber);
                purchaseParam.Add(CreatePurchaseParam.Promocodes, listOrder.SelectMany(o => _orderCouponService.GetCoupons(o))
                    .ToArray());
                purchaseParam.Add(CreatePurchaseParam.Cart, splitOrderData.Products);
                purchaseParam.Add(CreatePurchaseParam.Attrs, _attributesService.GetClosedOrderAttributes(listOrder));
                // The user's phone and card are taken from the first child order only.
                userPhone = _orderUserService.GetUserPhone(listOrder.FirstOrDefault());
                userCard = _orderUserService.GetUserCard(listOrder.FirstOrDefault());
            }

            purchaseParam.Add(CreatePurchaseParam.TestRequest, 1);
            // As in GetCalc, the card is preferred over the phone; with neither, a default pair
            // (default key, null value) is passed.
            if (!string.IsNullOrWhiteSpace(userCard))
            {
                userIdPair = new KeyValuePair<UserIdParam, object>(UserIdParam.OriginUserId, userCard);
            }
            else if (!string.IsNullOrWhiteSpace(userPhone))
            {
                userIdPair = new KeyValuePair<UserIdParam, object>(UserIdParam.UserPhone, userPhone);
            }
            else
            {
                userIdPair = new KeyValuePair<UserIdParam, object>();
            }

            var response = _purchaseClient.CreatePurchase(purchaseParam, userIdPair);
            if (response is null)
            {
                return null;
            }

            // Null means either no response object or a response without data.
            return response.Data is null ? null : response.Data;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Добавить бонусный платеж
        /// </summary>
        private void UpdatePoints(IOrder order, decimal points, IOperationService operationService)
        {
            // Any existing bonus payment is removed first; if removal throws, the method returns
            // and no new amount is added.
            if (_paymentService.GetPointsCount(order) > 0)
            {
                try
                {
                    order = operationService.GetOrderById(order.Id);
                    var pointsType = _paymentService.GetPointPaymentType();
                    // First throws when no payment of the points type exists, which the catch
                    // below logs.
                    var paymentItem = order.Payments.First(item => item.Type.Id == pointsType.Id);
                    operationService.DeletePaymentItem(paymentItem, order, _credentials);
                }
                catch (Exception er)
                {
                    _logger.Error(er, "Не удалось удалить бонусы из заказа {Number}: {ErMsg}", order.Number, er.Message);
                    return;
                }
            }

            // A zero or negative amount leaves the order with no bonus payment.
            if (points <= 0)
            {
                return;
            }

            try
            {
                // Reloads the order after the deletion so the edit session works on its current
                // state.
                order = operationService.GetOrderById(order.Id);
                var session = operationService.CreateEditSession();
                var pointsType = _paymentService.GetPointPaymentType();
                // Each added payment gets a new random GUID as its custom data.
                session.AddPaymentItem(
                    points,
                    new ExternalPaymentItemAdditionalData
                    {
                        CustomData = Guid.NewGuid().ToString()
                    },
                    pointsType,
                    order,
                    null);
                try
                {
                    operationService.SubmitChanges(session, _credentials);
                    _logger.Information("A bonus type has been added to the order in the amount of: {Points}", points);
                }
                catch (InvalidOperationException ex)
                {
                    _logger.Information("A bonus type has not been added to the order: {ErMsg}", ex.Message);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to add bonus points: {ErrorMessage}", e.Message);
            }
        }

        /// <summary>
        /// Получить ключ учитываемых баллов для_appCache
        /// </summary>
        private string GetProvisionalPointsCacheKey(IOrder order)
        {
            // Reloads the order so the key uses the current full sum and customer list.
            order = _operationService.GetOrderById(order.Id);
            // For full sum 1500 and no customers the key reads "Provisional points {id}  1500",
            // with an empty customer slot.
            return string.Format("Provisional points {0} {1} {2}", order.Id, order.CustomerIds?.FirstOrDefault(), order.FullSum);
        }

        /// <summary>
        /// Получить ключ информации о заказе для_appCache
        /// </summary>
        private string GetCalcCacheKey(IOrder order)
        {
            // The key changes when the phone, card, full sum or coupon list changes; adding a
            // coupon, for example, makes GetCalc send a new request.
            var phone = _orderUserService.GetUserPhone(order);
            var card = _orderUserService.GetUserCard(order);
            return string.Format(
                "{0} {1} {2} {3} {4} ({5})",
                nameof(GetCalc),
                order.Id,
                phone,
                card,
                order.FullSum,
                string.Join(",", _orderCouponService.GetCoupons(order).ToArray()));
        }
        #endregion

        /// <summary>
        /// Результат проверки промокода
        /// </summary>
        public enum PromocodeStatus
        {
            /// <summary>
            /// Values returned by CheckPromocode.
            /// </summary>
            Ok = 0,
            NotFound = 1,
            NotAvailable = 2,
        }
    }
}
