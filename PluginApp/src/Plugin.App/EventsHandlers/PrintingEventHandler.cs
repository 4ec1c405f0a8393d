/*
 * Keeps SailPlay loyalty data in step with the bill (pre-check) lifecycle. Before a bill it
 * removes the commented product and pushes payments to the loyalty service, skipping delivery
 * orders and the case where the cached current screen is the pay screen. On bill cancellation it
 * restores the commented product for a known user and deletes the SailPlay discount. While
 * printing it builds a footer: accrued points for an identified customer, or a self check-in QR
 * and posted payload for an anonymous one, then redeemed points, discount and the loyalty total.
 */
using Autofac;
using Clients.Payload.Interfaces;
using Clients.Payload.Models;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using LazyCache;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Xml.Linq;
using TerminalService.Sdk.Helpers;
using TerminalService.Sdk.Interfaces;
using Plugin.App.Helpers;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;

namespace Plugin.App.EventsHandlers
{
    [Precreation]
    public class PrintingEventHandler : IEventsHandler
    {
        /// <summary>
        /// All four subscriptions are added to this in the constructor and released together in
        /// Dispose.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        private readonly IPayloadClient _payloadClient;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IOperationService _operationService;
        private readonly IOrderProductCommentService _orderProductCommentService;
        private readonly IOrderDiscountService _orderDiscountService;
        private readonly IDeviceService _deviceService;
        private readonly IGeneralConstantsService _generalConstantsService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IOrderUserService _orderUserService;
        private readonly IAppCache _appCache;
        private readonly ILogger _logger;

        public PrintingEventHandler(
            INotificationService notificationService,
            IOperationService operationService,
            IPayloadClient payloadClient,
            IOrderProductCommentService orderProductCommentService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            IOrderDiscountService orderDiscountService,
            IOrderUserService orderUserService,
            IDeviceService deviceService,
            IGeneralConstantsService generalConstantsService,
            ILoyaltySailPlayService loyaltySailPlayService,
            IAppCache appCache,
            ILogger logger)
        {
            _payloadClient = payloadClient;
            _loyaltySailPlayService = loyaltySailPlayService;
            _orderUserService = orderUserService;
            _orderProductCommentService = orderProductCommentService;
            _configurationService = configurationService;
            _deviceService = deviceService;
            _generalConstantsService = generalConstantsService;
            _orderDiscountService = orderDiscountService;
            _operationService = operationService;
            _appCache = appCache;
            _logger = logger;

            notificationService.BeforeOrderBill.Subscribe(BeforeOrderBill).DisposeWith(_disposable);
            notificationService.BillChequePrinting.Subscribe(BillChequePrinting).DisposeWith(_disposable);
            notificationService.OrderBillCancelled.Subscribe(OrderBillCancelled).DisposeWith(_disposable);
            notificationService.BeforeDoCheque.Subscribe(LogPayments).DisposeWith(_disposable);
        }

        /// <summary>
        /// Both this container lookup and the injected _loyaltySailPlayService are used below: the
        /// calc calls go through this property, while payments and provisional points go through
        /// the field.
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        private void LogPayments((IOrder, IReadOnlyCollection<IPaymentItem>, IOperationService, IViewManager) args)
        {
            // Only logs. The payment items in the event tuple are not used; the order's own
            // Payments are destructured by Serilog via the @ prefix.
            _logger.Debug("Order {Number}:{Id}, payment types: {@Payments}", args.Item1.Number, args.Item1.Id, args.Item1.Payments);
        }

        private void OrderBillCancelled((IOrder, IUser) args)
        {
            // The commented product is added back only when the order has user data; the discount
            // removal below runs either way.
            var userData = _orderUserService.GetUserData(args.Item1);
            if (userData != null)
            {
                _orderProductCommentService.AddCommentedProductToOrder(_operationService, args.Item1, userData);
            }

            try
            {
                // The discount is removed through the edit callback's operation service (x.Item2),
                // not the injected one. Failures are logged at Information level and not rethrown.
                _operationService.TryEditCurrentOrder(x =>
                {
                    _orderDiscountService.DeleteDiscount(args.Item1, x.Item2);
                });
            }
            catch (Exception e)
            {
                _logger?.Information(e, e.Message);
            }
        }

        private void BeforeOrderBill((IOrder, IUser, IOperationService, IViewManager) args)
        {
            if (args.Item1 is IDeliveryOrder)
            {
                return;
            }

            // The cached value is a runtime class name stored by ScreenChangedHandler. Dropping
            // the leading 'I' turns IOrderPayScreen into OrderPayScreen so the two can match, and
            // a bill started from the pay screen skips the loyalty update.
            if (_appCache.Get<string>(Constants.IikoCurrentScreenKey) == nameof(IOrderPayScreen).Substring(1))
            {
                return;
            }

            _logger.Debug("Заказ {Number} начал переводиться в пречек", args.Item1.Number);
            // This removal pairs with OrderBillCancelled, which adds the same product back when
            // the bill is undone.
            _orderProductCommentService.DeleteCommentedProductFromOrder(args.Item1, args.Item3);
            _loyaltySailPlayService.AddOrUpdatePayments(args.Item1, args.Item3);
        }

        private BillCheque BillChequePrinting(Guid orderId)
        {
            _logger.Information("Printing bill for order {Id}", orderId);
            var order = _operationService.GetOrderById(orderId);
            if (order is IDeliveryOrder)
            {
                // Delivery orders get an empty cheque with no footer additions.
                return new BillCheque();
            }

            var infoCheque = new XElement("left");
            // The calc request is bounded to 3000 ms. The checks below tolerate a null result.
            var calc = LoyaltyService.GetCalc(order, (int)TimeSpan.FromSeconds(3).TotalMilliseconds);
            var provisionalPoints = _loyaltySailPlayService.GetProvisionalPoints(order);
            var siteDiscount = _orderDiscountService.GetSailPlayDiscount(order, calc);
            // Example: FullSum 1000 with 150 provisional points and a site discount of 50 gives
            // 800 as the printed loyalty total.
            var discountedSum = order.FullSum - provisionalPoints - siteDiscount;

            // A customer counts as present when the first customer id is not the default id. An
            // identified customer whose calc is null or shows no positive points falls through
            // both branches, so nothing is printed here.
            if (order.CustomerIds.FirstOrDefault() != default && calc != null && calc.Cart?.TotalPoints > 0)
            {
                infoCheque.Add(new XElement("pair",
                    new XAttribute("left", "Будет накоплено бонусов:"),
                    new XAttribute("right", calc.Cart.TotalPoints.ToString())
                ));
            }
            else if (order.CustomerIds.FirstOrDefault() == default)
            {
                // The payload key is the terminal number left-padded to four digits, followed by
                // the SailPlay form of the order number; for example, terminal 7 gives the prefix
                // 0007.
                var terminalNumber = _appCache.GetTerminalNumber().ToString().PadLeft(4, '0');
                var orderIdNumeric = order.Number.ToString()
                    .GetSailPlayNumber();
                var payloadUrl = terminalNumber + orderIdNumeric;

                var setPayload = new SetPayloadModel
                {
                    Expiration = 10,
                    Payload = new OrderPayload
                    {
                        StoreDepartmentId = _configurationService.Get().FirstSailPlayAccount.StoreDepartmentId,
                        TerminalId = _deviceService.TryGetDeviceGuid(),
                        ComponentKey = _generalConstantsService.ComponentKey,
                        OrderId = order.Id,
                        OrderIdSailPlay = order.GetOrderNum(),
                        OrderInfo = LoyaltyService.GetCalcParameters(order)
                    }
                };

                // The async call is neither awaited nor observed, so printing continues before the
                // payload is stored.
                _payloadClient.SetInfoAsync(payloadUrl, setPayload);
                // The same key becomes the QR content and the text printed under it, linking the
                // guest's scan to the stored payload.
                AddSelfCheckinQR(payloadUrl, ref infoCheque);
            }

            // Either value being positive prints all three lines, including a zero for the other
            // one.
            if (provisionalPoints > 0 || siteDiscount > 0)
            {                
                infoCheque.Add(new XElement("pair",
                    new XAttribute("left", "Будет списано бонусов:"),
                    new XAttribute("right", $"{provisionalPoints}")
                ));
                infoCheque.Add(new XElement("pair",
                    new XAttribute("left", "Скидка SailPlay:"),
                    new XAttribute("right", $"{siteDiscount}")
                ));
                infoCheque.Add(new XElement("pair",
                    new XAttribute("left", "ИТОГО с учетом программы лояльности:"),
                    new XAttribute("right", $"{discountedSum}")
                ));
            }
            else
            {
                _logger.Information("No bonuses were printed for order {Id} bill", orderId);
            }

            // The np element closes the block whichever branches ran.
            infoCheque.Add(new XElement("np"));

            return new BillCheque { BeforeFooter = infoCheque };
        }

        /// <summary>
        /// Appends a framed block: a separator line, a caption, a QR code of the key with medium
        /// error correction, the key as plain text, and another separator.
        /// </summary>
        private void AddSelfCheckinQR(string qrValue, ref XElement infoCheque)
        {
            infoCheque.Add(new XElement("line"));
            infoCheque.Add(new XElement("center", "Отсканируйте QR код для чекина из приложения гостя:"));
            infoCheque.Add(new XElement("qrcode",
                new XAttribute("size", "normal"),
                new XAttribute("correction", "medium"),
                qrValue
            ));
            infoCheque.Add(new XElement("center", qrValue));
            infoCheque.Add(new XElement("line"));
        }

        public void Dispose()
        {
            // Releases all four event subscriptions at once.
            _disposable?.Dispose();
        }
    }
}
