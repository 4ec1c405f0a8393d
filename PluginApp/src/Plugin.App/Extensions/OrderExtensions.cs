/*
 * Order helpers: find an applied discount by its type name, find a parent order Id, and split a
 * points total across several orders.
 */
using Plugin.Sdk.Interfaces;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.App.Extensions
{
    public static class OrderExtensions
    {
        public static IAppliedDiscountItem GetAppliedSailPlayDiscount(this IOrder order, string discountName)
        {
            // Comparison uses object.Equals, so it tolerates null names. A null AppliedDiscounts
            // collection or no match yields null.
            return order.AppliedDiscounts?.FirstOrDefault(x => Equals(x.Discount?.DiscountType?.Name, discountName));
        }

        public static readonly string _extDataKey = "ParentOrderId";

        public static Guid? GetParentId(this IOrder order, ISafeExternalDataService safeExternalDataService, ILocalCacheService localCacheService)
        {
            var parentId = Guid.Empty;
            // TryParse leaves Guid.Empty when the stored value is missing, null or unparsable,
            // which triggers the cache fallback below.
            Guid.TryParse(safeExternalDataService?.SafeGetExternalData(_extDataKey, order), out parentId);

            if (parentId == Guid.Empty)
            {
                parentId = localCacheService?.Get<Guid>(_extDataKey, order.Id) ?? Guid.Empty;
            }

            // Guid.Empty is treated as "no parent", so callers get null rather than an empty Guid.
            return parentId != Guid.Empty ? parentId : (Guid?)null;
        }

        /// <summary>
        /// Splits points evenly in rounds and caps each order at its ResultSum. Example: orders A
        /// (ResultSum 10) and B (100) with 60 points. Round one gives an average of 30: A is capped
        /// at 10, leaving 50, and B takes 30, leaving 20. Round two gives B all 20. The result is
        /// A=10, B=50. An empty list returns an empty dictionary, and duplicate order Ids make Add
        /// throw.
        /// </summary>
        public static Dictionary<Guid, decimal> GetPointToOrders(this List<IOrder> orders, decimal initFullPoint)
        {
            var initValues = new Dictionary<Guid, decimal>();
            var finalValues = new Dictionary<Guid, decimal>();
            foreach (var item in orders)
            {
                initValues.Add(item.Id, 0);
            }

            var fullPoint = initFullPoint;
            while (fullPoint > 0 && initValues.Count > 0)
            {
                var averagePoint = fullPoint / initValues.Count;
                if (averagePoint <= 0)
                {
                    break;
                }
                // The loop runs over the list filtered by initValues instead of over initValues
                // itself, so entries can be removed while it runs.
                foreach (var order in orders.Where(q => initValues.ContainsKey(q.Id)))
                {
                    if (initValues[order.Id] + averagePoint >= order.ResultSum)
                    {
                        finalValues.Add(order.Id, order.ResultSum);
                        fullPoint -= order.ResultSum - initValues[order.Id];
                        initValues.Remove(order.Id);
                    }
                    else
                    {
                        initValues[order.Id] += averagePoint;
                        fullPoint -= averagePoint;
                    }
                }
            }

            foreach (var item in initValues)
            {
                if (finalValues.ContainsKey(item.Key))
                {
                    finalValues[item.Key] += item.Value;
                }
                else
                {
                    finalValues.Add(item.Key, item.Value);
                }
            }

            return finalValues;
        }
    }
}
