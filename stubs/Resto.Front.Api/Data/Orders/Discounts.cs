// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api.Data.Orders
{
    public interface IDiscountType
    {
        Guid Id { get; }

        string Name { get; }

        bool Deleted { get; }

        bool IsActive { get; }

        bool CanApplySelectively { get; }

        /// <summary>
        /// The discount is a sum given when it is added (<see cref="Extensions.OperationServiceExtensions.AddFlexibleSumDiscount"/>).
        /// </summary>
        bool DiscountByFlexibleSum { get; }
    }

    /// <summary>
    /// A discount added to an order.
    /// </summary>
    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    /// <summary>
    /// An item of <see cref="IOrder.AppliedDiscounts"/>.
    /// </summary>
    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }

        decimal DiscountSum { get; }
    }
}
