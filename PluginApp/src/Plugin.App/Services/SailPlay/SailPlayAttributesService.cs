/*
 * Builds OrderAttributes records that describe an order or a set of split orders from front API
 * data. For a single order, a status before Closed gives a reduced open-order set; otherwise the
 * closed set adds payment method, discount flags, externally paid sums and host restaurant and
 * terminal names. Delivery orders take their type from the order's service type and their source
 * from the origin name. The collection overload merges split orders with sums, the earliest open
 * time, the latest close time, values from the first order and the list of child order numbers.
 * The check-in flag comes from the stored value, or from whether the first customer id resolves to
 * a client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Extensions;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    /// <inheritdoc />
    public sealed class SailPlayAttributesService : ISailPlayAttributesService
    {
        private readonly ILogger _logger;
        private readonly IOrderPaymentService _paymentService;
        private readonly IOrderDiscountService _discountService;
        private readonly IOperationService _operationService;

        public SailPlayAttributesService(ILogger logger, IOrderPaymentService paymentService, IOrderDiscountService discountService, IOperationService operationService)
        {
            _logger = logger;
            _paymentService = paymentService;
            _discountService = discountService;
            _operationService = operationService;
        }
        
        public OrderAttributes GetOrderAttributes(IOrder order)
        {
            // Relies on OrderStatus ordering: any status ordered before Closed counts as open,
            // while Closed and later ones use the closed attributes.
            return order.Status < OrderStatus.Closed ? GetOpenOrderAttributes(order) : GetClosedOrderAttributes(order);
        }


        /// <summary>
        /// Expects at least one order, since Min and Max throw on an empty collection.
        /// </summary>
        public OrderAttributes GetClosedOrderAttributes(ICollection<IOrder> orders)
        {
            var attributes = new OrderAttributes();

            // Summing nullable decimals skips nulls; e.g. 100 and null gives 100, and all null
            // gives 0, which is mapped back to null below.
            var externalDiscount = orders.Sum(GetExternalDiscount);
            var externalDiscountPayment = orders.Sum(GetExternalDiscountPayment);

            attributes.PaymentMethod = PaymentMethod(orders.SelectMany(o => o.Payments));
            attributes.DeliveryType = "Common";
            attributes.OpenDateTime = orders.Min(o => o.OpenTime);
            attributes.CloseDateTime = orders.Max(o => o.CloseTime);
            // Takes the first order's cashier only: if that order has none the result is null,
            // even when later orders have one. The waiter works the same way.
            attributes.CashierId = orders.Select(o => o.Cashier?.Id).FirstOrDefault();
            attributes.WaiterId = orders.Select(o => o.Waiter?.Id).FirstOrDefault();
            attributes.Source = null;
            // True when the points paid across all orders add up to more than zero; NotDiscount is
            // true only when the total discount is exactly zero.
            attributes.WriteOff = orders.Sum(o => _paymentService.GetPointsCount(o)) > 0;
            attributes.NotDiscount = orders.Sum(o => _discountService.GetOrderDiscount(o)) == 0;
            attributes.ExternalDiscount = externalDiscount == 0 ? null : externalDiscount;
            attributes.ExternalDiscountPayment = externalDiscountPayment == 0 ? null : externalDiscountPayment;
            attributes.PluginVersion = "0.1.1.22";
            // Uses the status of the first order only.
            attributes.OrderStatus = Enum.GetName(typeof(OrderStatus), orders.Select(o => o.Status).FirstOrDefault());
            attributes.RestaurantName = _operationService.GetHostRestaurant().Name;
            attributes.TerminalGroupName = _operationService.GetHostTerminalsGroup().Name;
            attributes.TerminalName = _operationService.GetHostTerminal().Name;
            attributes.IsOrderSplit = true;
            // E.g. numbers 12 and 13 give "12, 13".
            attributes.ChildOrders = string.Join(", ", orders.Select(o => o.GetOrderNum()));
            attributes.CheckInByHand = GetCheckInByHand(orders.FirstOrDefault());
            return attributes;
        }
        
        private OrderAttributes GetClosedOrderAttributes(IOrder order)
        {
            // A delivery order without an order type gets "Delivery"; its Source is the origin
            // name, while non-delivery orders have a null Source.
            if (order is IDeliveryOrder deliveryOrder)
            {
                return new OrderAttributes
                {
                    PaymentMethod = PaymentMethod(deliveryOrder.Payments),
                    DeliveryType = deliveryOrder.OrderType?.OrderServiceType.ToString() ?? "Delivery",
                    OpenDateTime = deliveryOrder.OpenTime,
                    CloseDateTime = deliveryOrder.CloseTime,
                    CashierId = deliveryOrder.Cashier?.Id,
                    WaiterId = deliveryOrder.Waiter?.Id,
                    Source = GetSourceValue(deliveryOrder),
                    WriteOff = _paymentService.GetPointsCount(deliveryOrder) > 0,
                    NotDiscount = _discountService.GetOrderDiscount(deliveryOrder) == 0,
                    ExternalDiscount = GetExternalDiscount(order),
                    ExternalDiscountPayment = GetExternalDiscountPayment(order),
                    PluginVersion = "0.1.1.22",
                    OrderStatus = Enum.GetName(typeof(OrderStatus), deliveryOrder.Status),
                    RestaurantName = _operationService.GetHostRestaurant().Name,
                    TerminalGroupName = _operationService.GetHostTerminalsGroup().Name,
                    TerminalName = _operationService.GetHostTerminal().Name,
                    CheckInByHand = GetCheckInByHand(order)
                    
                };
            }

            return new OrderAttributes
            {
                PaymentMethod = PaymentMethod(order.Payments),
                DeliveryType = "Common",
                OpenDateTime = order.OpenTime,
                CloseDateTime = order.CloseTime,
                CashierId = order.Cashier?.Id,
                WaiterId = order.Waiter?.Id,
                Source = null,
                WriteOff = _paymentService.GetPointsCount(order) > 0,
                NotDiscount = _discountService.GetOrderDiscount(order) == 0,
                ExternalDiscount = GetExternalDiscount(order),
                ExternalDiscountPayment = GetExternalDiscountPayment(order),
                PluginVersion = "0.1.1.22",
                OrderStatus = Enum.GetName(typeof(OrderStatus), order.Status),
                RestaurantName = _operationService.GetHostRestaurant().Name,
                TerminalGroupName = _operationService.GetHostTerminalsGroup().Name,
                TerminalName = _operationService.GetHostTerminal().Name,
                CheckInByHand = GetCheckInByHand(order)
            };
        }
            
        /// <summary>
        /// Open orders leave close time, discount fields, external sums and host names unset, and
        /// WriteOff is always true; the delivery branch also leaves PaymentMethod unset.
        /// </summary>
        private OrderAttributes GetOpenOrderAttributes(IOrder order)
        {
            if (order is IDeliveryOrder deliveryOrder)
            {
                return new OrderAttributes
                {
                    DeliveryType = deliveryOrder.OrderType?.OrderServiceType.ToString() ?? "Delivery",
                    OpenDateTime = deliveryOrder.OpenTime,
                    CashierId = deliveryOrder.Cashier?.Id,
                    WaiterId = deliveryOrder.Waiter?.Id,
                    Source = GetSourceValue(deliveryOrder),
                    WriteOff = true,
                    OrderStatus = Enum.GetName(typeof(OrderStatus), deliveryOrder.Status),
                    CheckInByHand = GetCheckInByHand(order)
                };
            }

            return new OrderAttributes
            {
                PaymentMethod = PaymentMethod(order.Payments),
                DeliveryType = "Common",
                OpenDateTime = order.OpenTime,
                CashierId = order.Cashier?.Id,
                WaiterId = order.Waiter?.Id,
                Source = null,
                WriteOff = true,
                OrderStatus = Enum.GetName(typeof(OrderStatus), order.Status),
                CheckInByHand = GetCheckInByHand(order)
            };
        }

        /// <summary>
        /// A stored flag wins; otherwise an order with no customer (default id) gives null.
        /// </summary>
        private bool? GetCheckInByHand(IOrder order)
        {
            var checkInByHand = order.GetCheckInByHand(_operationService);
            if (checkInByHand.HasValue)
            {
                return checkInByHand;
            }
            
            var customerId = order.CustomerIds.FirstOrDefault();
            if(customerId == default)
            {
                return null;
            }
            try
            {
                // Only existence matters: a found client gives true, EntityNotFoundException gives
                // null, and other exceptions propagate.
                _ = _operationService.GetClientById(customerId);
                return true;
            }
            catch (EntityNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Only closed orders count. The sum covers payments whose additional data is the
        /// iikoCard51 or writeoff kind; e.g. 150 and 50 give 200, and a zero total gives null.
        /// </summary>
        private decimal? GetExternalDiscountPayment(IOrder order)
        {
            if (order.Status != OrderStatus.Closed)
            {
                return null;
            }

            var paid = 0m;
            
            foreach (var item in order.Payments)
            {
                if (item.AdditionalData is IikoCard51PaymentItemAdditionalData)
                {
                    paid += item.Sum;
                }
                
                if (item.AdditionalData is WriteoffPaymentItemAdditionalData)
                {
                    paid += item.Sum;
                }
            }

            if (paid == 0)
            {
                return null;
            }

            return paid;
        }
        
        private decimal? GetExternalDiscount(IOrder order)
        {
            if (order.Status != OrderStatus.Closed)
            {
                return null;
            }

            // Discounts whose type name equals the discount service's own DiscountName are left
            // out, so only other discounts are summed; null AppliedDiscounts gives null through
            // the null-conditional operator.
            decimal? result = order.AppliedDiscounts?
                .Where(x => !Equals(x.Discount?.DiscountType?.Name, _discountService.DiscountName))
                .Sum(x => x.DiscountSum);
            
            return result is 0 or null ? null : result;
        }

        /// <summary>
        /// Non-delivery orders give null, and an exception while reading the origin name is logged
        /// and also gives null.
        /// </summary>
        private string GetSourceValue(IOrder order)
        {
            try
            {
                if (order is IDeliveryOrder deliveryOrder)
                {
                    return deliveryOrder?.OriginName;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "An error occurred while attempting to determine the value of the Premium attribute: {ErrorMessage}", e.Message);
            }
            
            return null;
        }

        private string PaymentMethod(IEnumerable<IPaymentItem> payments)
        {
            try
            {
                // The points payment type is excluded, and the rest are grouped by kind. E.g. cash
                // plus points gives "cash", two cash types give "cash", cash plus card gives
                // "combined", and points only or no payments give "none".
                var pointsPaymentType = _paymentService.GetPointPaymentType();
                var paymentType = payments?
                    .Where(item => item.Type.Id != pointsPaymentType.Id)
                    .GroupBy(item => item.Type.Kind)
                    .Select(item => item.Key);

                int count = paymentType?.Count() ?? 0;
                
                if (count == 1)
                {
                    // Maps the single kind to its attribute text; Card becomes "card_offline", and
                    // unlisted kinds become "unknown".
                    return paymentType.First() switch
                    {
                        PaymentTypeKind.Unknown => "unknown",
                        PaymentTypeKind.Cash => "cash",
                        PaymentTypeKind.Card => "card_offline",
                        PaymentTypeKind.Credit => "credit",
                        PaymentTypeKind.Writeoff => "writeoff",
                        PaymentTypeKind.Voucher => "voucher",
                        PaymentTypeKind.External => "external",
                        PaymentTypeKind.SmartSale => "smart_sale",
                        PaymentTypeKind.Sberbank => "sberbank",
                        PaymentTypeKind.Trpos => "trpos",
                        _ => "unknown"
                    };
                }

                if (count > 1)
                {
                    return "combined";
                }

                return "none";
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                return "none";
            }
        }
    }
}
