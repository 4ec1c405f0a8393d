// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors.Stubs;

namespace Resto.Front.Api.Editors
{
    /// <summary>
    /// Changes to orders, made together by <see cref="IOperationService.SubmitChanges"/>
    /// (<see cref="IOperationService.CreateEditSession"/>).
    /// </summary>
    public interface IEditSession
    {
        /// <returns>The new item, to refer to before the changes are submitted.</returns>
        INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest);

        /// <summary>
        /// Adds a modifier of the group <paramref name="productGroup"/> to a new item.
        /// </summary>
        void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderProductItemStub productItem);

        void ChangeOrderItemComment(string comment, IOrder order, INewOrderProductItemStub orderItem);

        void DeleteOrderItem(IOrder order, IOrderRootItem orderItem);

        void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrder order, IEnumerable<IOrderRootItem> orderItems);

        void AddPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, IPointOfSale pointOfSale);

        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order);

        void AddClientToOrder(IOrder order, IClient client);

        void RemoveOrderClient(IOrder order, IClient client);

        void AddFlexibleSumDiscount(decimal discountSum, IDiscountType discountType, IOrder order);

        /// <summary>
        /// Spreads the order's selective discount over its items: <c>ItemId</c> is an item's (or a modifier's, a component's) id.
        /// </summary>
        void ChangeSelectiveDiscount(IReadOnlyList<(Guid ItemId, decimal DiscountSum)> itemsDiscounts, IOrder order, IDiscountType discountType);

        void DeleteDiscount(IDiscountItem discountItem, IOrder order);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order);

        void DeleteOrderExternalData(string key, IOrder order);
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    /// <summary>
    /// An order item added in an edit session.
    /// </summary>
    public interface INewOrderProductItemStub
    {
    }
}
