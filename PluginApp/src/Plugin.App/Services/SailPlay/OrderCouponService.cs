/*
 * Keeps a list of coupon codes for each order as a JSON string array, read from two sources and
 * merged. GetCoupons combines the order's "promocodes" external data with a locally cached list,
 * and both GetCoupon and AddCoupon work on that merged list. AddCoupon writes the enlarged list to
 * the order's external data and to the local cache service. If the order is in use, it falls back
 * to the in-memory app cache, keyed by the order's own id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Newtonsoft.Json;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;




namespace Plugin.App.Services.SailPlay
{
    public sealed class OrderCouponService : IOrderCouponService
    {
        /// <summary>
        /// The same key names the order's external data entry and the local cache service entry.
        /// </summary>
        private const string _promocodesKey = "promocodes";
        private readonly IOperationService _operationService;
        private readonly IAppCache _appCache;
        private readonly ICredentials _credentials;
        private readonly ISafeExternalDataService _safeExternalDataService;
        private readonly ILocalCacheService _localCacheService;

        public OrderCouponService(
            IOperationService operationService,
            IAppCache appCache,
            ICredentials credentials,
            ISafeExternalDataService safeExternalDataService,
            ILocalCacheService localCacheService)
        {
#pragma warning disable 612
            _operationService = operationService;
#pragma warning restore 612
            _appCache = appCache;
            _credentials = credentials;
            _localCacheService = localCacheService;
            _safeExternalDataService = safeExternalDataService;
        }

        /// <summary>
        /// Returns the last code of the merged list, so a merged ["A","B","C"] gives "C"; an order
        /// with no codes gives null from LastOrDefault.
        /// </summary>
        public string GetCoupon(IOrder order)
        {
            var coupons = GetCoupons(order);

            return coupons != null ? coupons.LastOrDefault() : string.Empty;
        }

        public string AddCoupon(IOrder order, string coupon, IOperationService operationService)
        {
            var coupons = GetCoupons(order);
            // A code already in the merged list is not added or written again, but it is still
            // returned.
            if (!coupons.Contains(coupon))
            {
                coupons.Add(coupon);
                try
                {
                    _safeExternalDataService.SafeSetExternalData(_promocodesKey, coupons.ToJson(Formatting.Indented), order, true, _credentials);
                    _localCacheService.Insert(_promocodesKey, coupons.ToJson(Formatting.Indented), order.Id);
                }
                catch (Resto.Front.Api.Exceptions.EntityAlreadyInUseException)
                {
                    // When the order is reported as already in use, the list is stored only in the
                    // in-memory cache under promocodes-{order id}, where GetCoupons reads it for
                    // orders without a parent id.
                    AddCouponToLocalCache(coupons.ToJson(Formatting.Indented), order);
                }

            }

            return coupon;
        }

        public List<string> GetCoupons(IOrder order)
        {
            var coupons = new List<string>();

            var orderCoupon = _operationService.TryGetOrderExternalDataByKey(order, _promocodesKey);

            if (!string.IsNullOrEmpty(orderCoupon))
            {
                coupons.AddRange(orderCoupon.GetObjectFromJson<List<string>>());
            }

            var couponCache = GetCouponFromLocalCache(order);

            if (!string.IsNullOrEmpty(couponCache))
            {
                coupons.AddRange(couponCache.GetObjectFromJson<List<string>>());
            }

            // Codes keep the order in which they first appear: external ["A","B"] and cached
            // ["B","C"] give ["A","B","C"].
            return coupons.Distinct().ToList();
        }

        public void DeleteCoupon(IOrder order, IOperationService operationService)
        {
            // Appends an empty string through AddCoupon; if the list held none, it becomes the
            // last entry and GetCoupon then returns an empty string.
            AddCoupon(order, string.Empty, operationService);
        }

        private void AddCouponToLocalCache(string promocodesList, IOrder order)
        {
            _appCache.Add(GetCouponCacheKey(order.Id), promocodesList);
        }

        private string GetCouponFromLocalCache(IOrder order)
        {
            var parentId = order.GetParentId(_safeExternalDataService, _localCacheService);
            // When the order has a parent id, the in-memory app cache is not checked at all.
            if (parentId.HasValue)
                return _localCacheService.Get<string>(GetCouponCacheKey(parentId.Value), parentId.Value);

            if (_appCache.TryGetValue(GetCouponCacheKey(order.Id), out string promocodesListValue))
            {
                return promocodesListValue;
            }

            return null;
        }

        private string GetCouponCacheKey(Guid orderId)
        {
            return $"promocodes-{orderId}";
        }
    }
}
