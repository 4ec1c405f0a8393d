// Stand-in for iikoFront (the host): what the cashier does at the front, firing the host's events the plug-in handles.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Exceptions;
using FrontHost.Front.Screens;

namespace FrontHost.Front
{
    public sealed partial class InMemoryFront
    {
        private Order Current => CurrentOrder ?? throw new InvalidOperationException("No order is open: type 'new' or 'select <number>'.");

        private void Changed(Order order) => Notifications.OrderChanged.Fire(new EntityChangedEventArgs<IOrder>(order));

        /// <summary>
        /// Opens a new order with one guest on the order edit screen.
        /// </summary>
        public Order NewOrder()
        {
            Order order;
            lock (Sync)
            {
                order = new Order { Number = ++_lastOrderNumber, Cashier = CurrentUser, Waiter = CurrentUser, Guests = new[] { new Guest { Name = "Гость 1" } } };
                Orders.Add(order);
            }

            CurrentOrder = order;
            Changed(order);
            ChangeScreen(new OrderEditScreen());
            return order;
        }

        /// <summary>
        /// Opens an order on the order edit screen.
        /// </summary>
        public Order SelectOrder(int number)
        {
            lock (Sync) CurrentOrder = Orders.FirstOrDefault(o => o.Number == number && !o.SplitUp) ?? throw new InvalidOperationException($"No order number {number}.");
            ChangeScreen(new OrderEditScreen());
            return CurrentOrder;
        }

        /// <param name="product">The product's quick code or number.</param>
        public OrderProductItem AddProduct(string product, decimal amount = 1)
        {
            var order = Current;
            var item = new OrderProductItem
            {
                Product = Products.FirstOrDefault(p => p.IsActive && (p.Code == product || p.Number == product)) ?? throw new InvalidOperationException($"No active product '{product}'."),
                Amount = amount,
                Guest = (Guest)order.Guests.FirstOrDefault()
            };
            lock (Sync) order.Items = order.Items.Append(item).ToArray();
            Changed(order);
            return item;
        }

        public void SetExternalData(string key, string value)
        {
            var order = Current;
            lock (Sync) order.ExternalData = order.ExternalData.SetItem(key, value);
            Changed(order);
        }

        public void ChangeScreen(IScreen screen)
        {
            CurrentScreen = screen;
            Notifications.ScreenChanged.Fire(screen);
        }

        /// <summary>
        /// A barcode scanned on the order edit screen: the plug-in's handlers are asked in turn until one handles it.
        /// </summary>
        public bool Scan(string barcode) => Notifications.OrderEditBarcodeScanned.Fire((barcode, Current, this, ViewManager)).Any(handled => handled);

        public void PressButton(string caption)
        {
            var button = Buttons.FirstOrDefault(b => b.Caption.Equals(caption, StringComparison.OrdinalIgnoreCase)) ?? throw new InvalidOperationException($"No button '{caption}'.");
            if (button.OrderEditScreen)
            {
                button.OrderEditCallback((Current, this, ViewManager));
            }
            else
            {
                button.PluginsMenuCallback((ViewManager, Device));
            }
        }

        /// <returns><c>false</c> when a plug-in keeps the payment screen closed.</returns>
        public bool GoToPayment()
        {
            var order = Current;
            try
            {
                Notifications.NavigatingToPaymentScreen.Fire((order, Device, this, ViewManager, Device));
            }
            catch (OperationCanceledException)
            {
                Write("[front] the payment screen stays closed");
                return false;
            }

            ChangeScreen(new OrderPayScreen());
            return true;
        }

        /// <summary>
        /// Adds a payment by hand; a plug-in's payment processor of the type's system collects its data first and may refuse it.
        /// </summary>
        /// <param name="type">The payment type's name or system key.</param>
        public PaymentItem Pay(string type, decimal sum)
        {
            var order = Current;
            var paymentType = PaymentTypes.FirstOrDefault(t => t.Name.Equals(type, StringComparison.OrdinalIgnoreCase) || t.PaymentSystemKey == type)
                              ?? throw new InvalidOperationException($"No payment type '{type}'.");
            var processor = PaymentProcessors.FirstOrDefault(p => p.PaymentSystemKey == paymentType.PaymentSystemKey);
            var context = new PaymentDataContext();
            try
            {
                processor?.CollectData(order.Id, paymentType.Id, CurrentUser, Device, ViewManager, context);
            }
            catch (PaymentActionFailedException e)
            {
                AddErrorMessage($"Оплата {paymentType.Name} отклонена: {e.Message}");
                return null;
            }

            var payment = new PaymentItem { Type = paymentType, Sum = sum };
            lock (Sync) order.Payments = order.Payments.Append(payment).ToArray();
            processor?.OnPaymentAdded(order, payment, CurrentUser, this, Device, ViewManager, context);
            Changed(order);
            return payment;
        }

        /// <returns>The printed bill, or <c>null</c> when a plug-in cancels it.</returns>
        public List<string> Bill()
        {
            var order = Current;
            try
            {
                Notifications.BeforeOrderBill.Fire((order, CurrentUser, this, ViewManager));
            }
            catch (OperationCanceledException)
            {
                Write("[front] the bill is cancelled");
                return null;
            }

            lock (Sync)
            {
                order.Status = OrderStatus.Bill;
                order.LiveItems.ToList().ForEach(item => item.Status = OrderItemStatus.Printed);
            }

            Changed(order);
            var bill = Printing.Order(order, "BILL");
            foreach (var cheque in Notifications.BillChequePrinting.Fire(order.Id).Where(cheque => cheque?.BeforeFooter != null))
            {
                bill.AddRange(Printing.Markup(cheque.BeforeFooter));
            }

            return Print(bill);
        }

        public void CancelBill()
        {
            var order = Current;
            lock (Sync) order.Status = OrderStatus.New;
            Changed(order);
            Notifications.OrderBillCancelled.Fire((order, CurrentUser));
        }

        /// <summary>
        /// Closes the order: what is left to pay goes in cash, the cheque processors add to the cheque, the order is closed.
        /// </summary>
        /// <returns>The printed cheque.</returns>
        public List<string> Close()
        {
            var order = Current;
            Notifications.BeforeDoCheque.Fire((order, order.Payments.ToArray(), this, ViewManager));
            var rest = order.ResultSum - order.Payments.Sum(p => p.Sum);
            if (rest > 0)
            {
                lock (Sync) order.Payments = order.Payments.Append(new PaymentItem { Type = PaymentTypes[0], Sum = rest }).ToArray();
            }

            var cheque = Printing.Order(order, "CHEQUE");
            var chequeTask = new ChequeTask { OrderId = order.Id, OrderNumber = order.Number };
            foreach (var processor in ChequeTaskProcessors.ToArray())
            {
                var result = processor.BeforeDoCheckAction(chequeTask, Device, new CashRegisterChequeExtensions(), ViewManager);
                result?.AfterCheque?.ForEach(document => cheque.AddRange(Printing.Markup(document.Markup)));
            }

            lock (Sync)
            {
                order.Status = OrderStatus.Closed;
                order.CloseTime = DateTime.Now;
            }

            Changed(order);
            CurrentOrder = null;
            ChangeScreen(new MainScreen());
            return Print(cheque);
        }

        /// <summary>
        /// Storno of a closed order.
        /// </summary>
        public void Storno(int number)
        {
            Order order;
            lock (Sync) order = Orders.FirstOrDefault(o => o.Number == number && o.Status == OrderStatus.Closed) ?? throw new InvalidOperationException($"No closed order number {number}.");
            Notifications.OrderStorned.Fire((order, Guid.NewGuid(), CurrentUser));
            Write($"[front] order {order.Number} storned");
        }

        /// <summary>
        /// Splits the order by the cash registers of its items: one child order per cash register; the first child is opened.
        /// </summary>
        public List<Order> Split()
        {
            var parent = Current;
            if (NeedToSplitOrderBeforePayment(parent).CheckSplitRequiredResult == 0)
            {
                throw new InvalidOperationException("The order's items are all of one cash register.");
            }

            var children = new List<Order>();
            lock (Sync)
            {
                foreach (var items in parent.LiveItems.GroupBy(item => ((Product)item.Product).CashRegister))
                {
                    var child = new Order
                    {
                        Number = ++_lastOrderNumber,
                        Cashier = parent.Cashier,
                        Waiter = parent.Waiter,
                        Guests = parent.Guests,
                        CustomerIds = parent.CustomerIds,
                        Items = items.Select(item => new OrderProductItem { Product = item.Product, Amount = item.Amount, Guest = item.Guest, Comment = item.Comment }).ToArray()
                    };
                    children.Add(child);
                    Orders.Add(child);
                }

                parent.SplitUp = true;
            }

            children.ForEach(Changed);
            Notifications.OrderSplittedByCashRegisters.Fire((parent, children.Select(child => child.Id).ToArray(), CurrentUser));
            Write($"[front] order {parent.Number} split into {string.Join(", ", children.Select(child => child.Number))}");
            CurrentOrder = children[0];
            return children;
        }

        private List<string> Print(List<string> lines)
        {
            lines.ForEach(Write);
            return lines;
        }
    }
}
