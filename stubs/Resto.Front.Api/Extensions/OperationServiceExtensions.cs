// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api.Extensions
{
    /// <summary>
    /// Single edits of an order: each makes one change in a new edit session and submits it.
    /// </summary>
    public static class OperationServiceExtensions
    {
        public static void AddClientToOrder(this IOperationService operationService, IOrder order, IClient client, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.AddClientToOrder(order, client));
        }

        public static void RemoveOrderClient(this IOperationService operationService, IOrder order, IClient client, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.RemoveOrderClient(order, client));
        }

        public static void AddFlexibleSumDiscount(this IOperationService operationService, decimal discountSum, IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.AddFlexibleSumDiscount(discountSum, discountType, order));
        }

        public static void ChangeSelectiveDiscount(this IOperationService operationService, IReadOnlyList<(Guid ItemId, decimal DiscountSum)> itemsDiscounts, IOrder order, IDiscountType discountType, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.ChangeSelectiveDiscount(itemsDiscounts, order, discountType));
        }

        public static void DeleteDiscount(this IOperationService operationService, IDiscountItem discountItem, IOrder order, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.DeleteDiscount(discountItem, order));
        }

        public static void AddOrderExternalData(this IOperationService operationService, string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.AddOrderExternalData(key, value, isPublic, order));
        }

        public static void DeleteOrderExternalData(this IOperationService operationService, string key, IOrder order, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.DeleteOrderExternalData(key, order));
        }

        public static void DeleteOrderItem(this IOperationService operationService, IOrder order, IOrderRootItem orderItem, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.DeleteOrderItem(order, orderItem));
        }

        public static void DeletePrintedOrderItems(this IOperationService operationService, string comment, WriteoffOptions writeoffOptions, IOrder order, IEnumerable<IOrderRootItem> orderItems, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.DeletePrintedOrderItems(comment, writeoffOptions, order, orderItems));
        }

        public static void DeletePaymentItem(this IOperationService operationService, IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            Edit(operationService, credentials, session => session.DeletePaymentItem(paymentItem, order));
        }

        private static void Edit(IOperationService operationService, ICredentials credentials, Action<IEditSession> change)
        {
            var editSession = operationService.CreateEditSession();
            change(editSession);
            operationService.SubmitChanges(editSession, credentials);
        }
    }
}
