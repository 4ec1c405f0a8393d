// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// An item of <see cref="IOrder.Items"/>: <see cref="IOrderProductItem"/>, <see cref="IOrderCompoundItem"/> or <see cref="IOrderServiceItem"/>.
    /// </summary>
    public interface IOrderRootItem
    {
        Guid Id { get; }

        bool Deleted { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }

        decimal Amount { get; }

        decimal ResultSum { get; }

        OrderItemStatus Status { get; }

        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }

        decimal ResultSum { get; }
    }

    /// <summary>
    /// An item made of a primary and an optional secondary component.
    /// </summary>
    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }

        IOrderCompoundItemComponent PrimaryComponent { get; }

        /// <summary>
        /// <c>null</c> when the item has one component.
        /// </summary>
        IOrderCompoundItemComponent SecondaryComponent { get; }

        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }

        IProduct Product { get; }

        decimal ResultSum { get; }

        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }

        IProduct Product { get; }

        decimal Amount { get; }

        decimal ResultSum { get; }
    }

    public enum OrderItemStatus
    {
        /// <summary>
        /// Added, not yet printed.
        /// </summary>
        Added,

        /// <summary>
        /// Printed: it is deleted with a write-off (<see cref="Extensions.OperationServiceExtensions.DeletePrintedOrderItems"/>).
        /// </summary>
        Printed
    }

    /// <summary>
    /// A reason for deleting printed items.
    /// </summary>
    public interface IRemovalType
    {
        WriteoffType WriteoffType { get; }
    }

    public enum WriteoffType
    {
        None
    }

    /// <summary>
    /// How deleted printed items are written off.
    /// </summary>
    public sealed class WriteoffOptions
    {
        private WriteoffOptions(IRemovalType removalType)
        {
            RemovalType = removalType;
        }

        public IRemovalType RemovalType { get; }

        public static WriteoffOptions Auto(IRemovalType removalType)
        {
            return new WriteoffOptions(removalType);
        }
    }
}
