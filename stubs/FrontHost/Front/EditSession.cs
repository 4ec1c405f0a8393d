// Stand-in for iikoFront (the host): an edit session — changes to orders kept until submitted, then applied together.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;

namespace FrontHost.Front
{
    public sealed class EditSession : IEditSession
    {
        private readonly InMemoryFront _front;
        private readonly List<(Guid OrderId, Action<Order> Change)> _changes = new List<(Guid, Action<Order>)>();

        public EditSession(InMemoryFront front) => _front = front;

        private void Change(IOrder order, Action<Order> change) => _changes.Add((order.Id, change));

        /// <summary>
        /// Applies the changes in order, then tells the plug-in which orders changed.
        /// </summary>
        public void Submit()
        {
            var changed = new List<Order>();
            lock (_front.Sync)
            {
                foreach (var (orderId, change) in _changes)
                {
                    var order = _front.Order(orderId);
                    change(order);
                    if (!changed.Contains(order))
                    {
                        changed.Add(order);
                    }
                }
            }

            changed.ForEach(order => _front.Notifications.OrderChanged.Fire(new EntityChangedEventArgs<IOrder>(order)));
        }

        public INewOrderProductItemStub AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuestItem guest)
        {
            var item = new OrderProductItem { Amount = amount, Product = product, Guest = (Guest)guest };
            Change(order, o => o.Items = o.Items.Append(item).ToArray());
            return item;
        }

        public void AddOrderModifierItem(int amount, IProduct product, IProductGroup productGroup, IOrder order, INewOrderProductItemStub productItem)
        {
            var item = (OrderProductItem)productItem;
            Change(order, o => item.AssignedModifiers = item.AssignedModifiers.Append(new OrderModifierItem { Amount = amount, Product = product }).ToArray());
        }

        public void ChangeOrderItemComment(string comment, IOrder order, INewOrderProductItemStub orderItem) =>
            Change(order, o => ((OrderProductItem)orderItem).Comment = comment);

        public void DeleteOrderItem(IOrder order, IOrderRootItem orderItem) =>
            Change(order, o => o.Items = o.Items.Where(item => item.Id != orderItem.Id).ToArray());

        public void DeletePrintedOrderItems(string comment, WriteoffOptions writeoffOptions, IOrder order, IEnumerable<IOrderRootItem> orderItems)
        {
            var ids = orderItems.Select(item => item.Id).ToList();
            Change(order, o => o.LiveItems.Where(item => ids.Contains(item.Id)).ToList().ForEach(item => item.Deleted = true));
        }

        public void AddPaymentItem(decimal sum, PaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, IPointOfSale pointOfSale) =>
            Change(order, o => o.Payments = o.Payments.Append(new PaymentItem { Sum = sum, Type = paymentType, AdditionalData = additionalData }).ToArray());

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order) =>
            Change(order, o => o.Payments = o.Payments.Where(payment => payment != paymentItem).ToArray());

        public void AddClientToOrder(IOrder order, IClient client) =>
            Change(order, o => o.CustomerIds = o.CustomerIds.Where(id => id != client.Id).Append(client.Id).ToArray());

        public void RemoveOrderClient(IOrder order, IClient client) =>
            Change(order, o => o.CustomerIds = o.CustomerIds.Where(id => id != client.Id).ToArray());

        public void AddFlexibleSumDiscount(decimal discountSum, IDiscountType discountType, IOrder order) =>
            Change(order, o => o.AppliedDiscounts = o.AppliedDiscounts.Append(new DiscountItem { DiscountType = discountType, DiscountSum = discountSum }).ToArray());

        /// <summary>
        /// Sets each listed item's (or modifier's) share of the discount; the discount's sum becomes the sum of the shares.
        /// </summary>
        public void ChangeSelectiveDiscount(IReadOnlyList<(Guid ItemId, decimal DiscountSum)> itemsDiscounts, IOrder order, IDiscountType discountType) =>
            Change(order, o =>
            {
                decimal Share(Guid id) => itemsDiscounts.Where(x => x.ItemId == id).Sum(x => x.DiscountSum);
                foreach (var item in o.LiveItems)
                {
                    item.DiscountSum = Share(item.Id);
                    item.AssignedModifiers.Cast<OrderModifierItem>().ToList().ForEach(modifier => modifier.DiscountSum = Share(modifier.Id));
                }

                var discount = o.AppliedDiscounts.Cast<DiscountItem>().FirstOrDefault(d => d.DiscountType.Id == discountType.Id);
                if (discount == null)
                {
                    discount = new DiscountItem { DiscountType = discountType };
                    o.AppliedDiscounts = o.AppliedDiscounts.Append(discount).ToArray();
                }

                discount.DiscountSum = itemsDiscounts.Sum(x => x.DiscountSum);
            });

        public void DeleteDiscount(IDiscountItem discountItem, IOrder order) =>
            Change(order, o =>
            {
                o.AppliedDiscounts = o.AppliedDiscounts.Where(d => d.Discount != discountItem).ToArray();
                foreach (var item in o.LiveItems)
                {
                    item.DiscountSum = 0;
                    item.AssignedModifiers.Cast<OrderModifierItem>().ToList().ForEach(modifier => modifier.DiscountSum = 0);
                }
            });

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order) =>
            Change(order, o => o.ExternalData = o.ExternalData.SetItem(key, value));

        public void DeleteOrderExternalData(string key, IOrder order) =>
            Change(order, o => o.ExternalData = o.ExternalData.Remove(key));
    }
}
