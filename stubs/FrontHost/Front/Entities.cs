// Stand-in for iikoFront (the host): the front's data — menu, orders and their items, clients, payments, discounts, users.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;

namespace FrontHost.Front
{
    // Lists are replaced, never changed in place (under the front's lock), so readers on other threads see whole lists.

    public sealed class ProductGroup : IProductGroup
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public ProductGroup Parent { get; set; }
        public List<Product> Products { get; } = new List<Product>();
        public List<ProductGroup> Groups { get; } = new List<ProductGroup>();

        public IProductGroup TryGetParent() => Parent;
        public IReadOnlyList<IProduct> TryGetChildProducts() => Products;
        public IReadOnlyList<IProductGroup> TryGetChildGroups() => Groups;
    }

    public sealed class Product : IProduct
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Number { get; set; }

        /// <summary>The cashier's quick code.</summary>
        public string Code { get; set; }
        public decimal Price { get; set; }
        public bool IsActive { get; set; } = true;

        /// <summary>The cash register the product is sold at (an order with several must be split before payment).</summary>
        public int CashRegister { get; set; } = 1;
        public ProductGroup Parent { get; set; }

        public IProductGroup TryGetParent() => Parent;
    }

    public sealed class Guest : IOrderGuestItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public sealed class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal ResultSum => ((Product)Product).Price * Amount - DiscountSum;
    }

    public sealed class OrderProductItem : IOrderProductItem, INewOrderProductItemStub
    {
        public Guid Id { get; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public Guest Guest { get; set; }
        public decimal Amount { get; set; }
        public string Comment { get; set; }
        public OrderItemStatus Status { get; set; }
        public decimal DiscountSum { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = Array.Empty<IOrderModifierItem>();
        public decimal ResultSum => ((Product)Product).Price * Amount - DiscountSum;
        public decimal FullSum => ((Product)Product).Price * Amount + AssignedModifiers.Sum(m => ((Product)m.Product).Price * m.Amount);
    }

    public sealed class DiscountType : IDiscountType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public bool Deleted { get; set; }
        public bool IsActive { get; set; } = true;
        public bool CanApplySelectively { get; set; }
        public bool DiscountByFlexibleSum { get; set; }
    }

    public sealed class DiscountItem : IDiscountItem, IAppliedDiscountItem
    {
        public IDiscountType DiscountType { get; set; }
        public decimal DiscountSum { get; set; }
        public IDiscountItem Discount => this;
    }

    public sealed class PaymentType : IPaymentType
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }

        /// <summary>The payment system (a plug-in's processor) the type belongs to, or <c>null</c>.</summary>
        public string PaymentSystemKey { get; set; }
    }

    public sealed class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public PaymentStatus Status { get; set; }
        public PaymentItemAdditionalData AdditionalData { get; set; }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? CloseTime { get; set; }
        public IUser Cashier { get; set; }
        public IUser Waiter { get; set; }

        /// <summary>Split into child orders: no longer among the front's orders.</summary>
        public bool SplitUp { get; set; }
        public IReadOnlyList<IOrderGuestItem> Guests { get; set; } = Array.Empty<IOrderGuestItem>();
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = Array.Empty<IOrderRootItem>();
        public IReadOnlyList<Guid> CustomerIds { get; set; } = Array.Empty<Guid>();
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; set; } = Array.Empty<IAppliedDiscountItem>();
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = Array.Empty<IPaymentItem>();
        public ImmutableDictionary<string, string> ExternalData { get; set; } = ImmutableDictionary<string, string>.Empty;

        public IEnumerable<OrderProductItem> LiveItems => Items.Cast<OrderProductItem>().Where(i => !i.Deleted);
        public decimal FullSum => LiveItems.Sum(i => i.FullSum);
        public decimal ResultSum => FullSum - AppliedDiscounts.Sum(d => d.DiscountSum);
    }

    public sealed class ClientPhone : IClientPhone
    {
        public bool IsMain { get; set; }
        public string Value { get; set; }
    }

    public sealed class ClientEmail : IClientEmail
    {
        public string Value { get; set; }
    }

    public sealed class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CardNumber { get; set; }
        public IReadOnlyList<IClientPhone> Phones { get; set; } = Array.Empty<IClientPhone>();
        public IReadOnlyList<IClientEmail> Emails { get; set; } = Array.Empty<IClientEmail>();
    }

    public sealed class User : IUser
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Pin { get; set; }
        public string[] Rights { get; set; } = Array.Empty<string>();
    }

    public sealed class Credentials : ICredentials
    {
        public Credentials(User user) => User = user;
        public User User { get; }
    }

    public sealed class Named : IRestaurant, ITerminalsGroup, ITerminal
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public sealed class RemovalType : IRemovalType
    {
        public WriteoffType WriteoffType => WriteoffType.None;
    }

    /// <summary>The front's devices and contexts the plug-in only passes along.</summary>
    public sealed class Device : IReceiptPrinter, IPointOfSale, ICashRegisterInfo, INavigatingToPaymentScreenOperationContext
    {
    }

    public sealed class PaymentDataContext : IPaymentDataContext
    {
        public string CustomData { get; set; }
        public string GetCustomData() => CustomData;
    }

    /// <summary>A button a plug-in added; <see cref="OrderEditScreen"/> tells the order edit screen's from the plugins menu's.</summary>
    public sealed class Button
    {
        public string Caption { get; set; }
        public bool OrderEditScreen { get; set; }
        public Action<(IViewManager viewManager, IReceiptPrinter printer)> PluginsMenuCallback { get; set; }
        public Action<(IOrder order, Resto.Front.Api.IOperationService operationService, IViewManager viewManager)> OrderEditCallback { get; set; }
    }
}

namespace FrontHost.Front.Screens
{
    // The plug-in tells screens apart by type and by class name (OrderPayScreen).
    public sealed class OrderEditScreen : Resto.Front.Api.Data.Screens.IOrderEditScreen
    {
    }

    public sealed class OrderPayScreen : Resto.Front.Api.Data.Screens.IOrderPayScreen
    {
    }

    public sealed class MainScreen : Resto.Front.Api.Data.Screens.IScreen
    {
    }
}
