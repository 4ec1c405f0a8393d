// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>
        /// The product's article (code).
        /// </summary>
        string Number { get; }

        /// <summary>
        /// The price of the product in the menu.
        /// </summary>
        decimal Price { get; }

        bool IsActive { get; }

        /// <returns>The group the product is in, or <c>null</c>.</returns>
        IProductGroup TryGetParent();
    }

    /// <summary>
    /// A group of the menu.
    /// </summary>
    public interface IProductGroup
    {
        string Name { get; }

        string Number { get; }

        /// <returns>The group this group is in, or <c>null</c>.</returns>
        IProductGroup TryGetParent();

        IReadOnlyList<IProduct> TryGetChildProducts();

        IReadOnlyList<IProductGroup> TryGetChildGroups();
    }

    /// <summary>
    /// A group of modifiers of a product (<see cref="IOperationService.GetGroupModifiers"/>).
    /// </summary>
    public interface IGroupModifier
    {
        IProductGroup ProductGroup { get; }

        int MinimumAmount { get; }

        int MaximumAmount { get; }

        IReadOnlyList<IChildModifier> Items { get; }
    }

    /// <summary>
    /// A modifier of an <see cref="IGroupModifier"/>.
    /// </summary>
    public interface IChildModifier
    {
        IProduct Product { get; }

        int DefaultAmount { get; }

        int MaximumAmount { get; }
    }
}

namespace Resto.Front.Api.Data.MenuCategories
{
    /// <summary>
    /// Interfaces/IOrderPaymentService.cs imports this namespace and names none of its types:
    /// this internal type only makes the namespace exist.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}
