// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }

        int Number { get; }

        OrderStatus Status { get; }

        DateTime OpenTime { get; }

        /// <summary>
        /// <c>null</c> while the order is open.
        /// </summary>
        DateTime? CloseTime { get; }

        IUser Cashier { get; }

        IUser Waiter { get; }

        /// <summary>
        /// The sum before discounts.
        /// </summary>
        decimal FullSum { get; }

        /// <summary>
        /// The sum to pay.
        /// </summary>
        decimal ResultSum { get; }

        IReadOnlyList<IOrderGuestItem> Guests { get; }

        IReadOnlyList<IOrderRootItem> Items { get; }

        /// <summary>
        /// Ids of the clients (<see cref="Brd.IClient"/>) added to the order.
        /// </summary>
        IReadOnlyList<Guid> CustomerIds { get; }

        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }

        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IOrderType OrderType { get; }

        /// <summary>
        /// Where the delivery order came from.
        /// </summary>
        string OriginName { get; }
    }

    public interface IOrderType
    {
        OrderServiceType OrderServiceType { get; }
    }

    /// <summary>
    /// The plug-in only prints it (<c>ToString()</c>).
    /// </summary>
    public enum OrderServiceType
    {
    }

    /// <summary>
    /// Statuses in the order an order goes through them.
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// Open (the plug-in reads it as <c>Status &lt; OrderStatus.Bill</c>).
        /// </summary>
        New,

        Bill,

        Closed
    }

    /// <summary>
    /// The plug-in only prints it (<c>Enum.GetName</c>).
    /// </summary>
    public enum PaymentStatus
    {
    }

    /// <summary>
    /// A guest of the order (items are added for a guest).
    /// </summary>
    public interface IOrderGuestItem
    {
    }

    /// <summary>
    /// The answer of <see cref="IOperationService.NeedToSplitOrderBeforePayment"/>.
    /// </summary>
    public sealed class SplitOrderCheckResult
    {
        /// <summary>
        /// Greater than zero when the order must be split before payment.
        /// </summary>
        public int CheckSplitRequiredResult { get; set; }
    }
}
