/*
 * Builds extra printable markup with loyalty details for the order behind a fiscal cheque, and
 * hands it back to be printed after the cheque. BeforeDoCheckAction reads the plugin
 * configuration, loads the order and asks the loyalty service for a calculation. It then fills one
 * XElement section by section: order text blocks, gift positions, discounts and written-off
 * points, and the guest's points balance. Each section runs in its own try/catch, so a failing
 * section leaves the other sections' output in place. Service calls go through
 * ExecuteMethodWithStopwatch, which logs a warning for any call over two seconds; the other
 * cash-register hooks are empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Autofac;
using Clients.SailPlay.Enums;
using Plugin.App.Interfaces;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;
using Serilog;
using IUser = Resto.Front.Api.Data.Security.IUser;

namespace Plugin.App.Processors
{
    /// <summary>
    ///     Обработчик кассовых операций: дополняет чек информацией программы лояльности
    /// </summary>
    [Precreation]
    public sealed class ChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        /// <summary>
        /// Collaborators injected through the constructor: the configuration service is read on
        /// each cheque, and the others supply the order, points, discount, guest and product data
        /// used in the markup.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _userSailPlayService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderPaymentService _orderPaymentService;
        private readonly IOrderDiscountService _orderDiscountService;
        private readonly IProductService _productService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;

        public ChequeTaskProcessor(ILogger logger,
            IOperationService operationService,
            ISailPlayUserService userSailPlayService,
            IOrderUserService orderUserService,
            IOrderPaymentService orderPaymentService,
            IOrderDiscountService orderDiscountService,
            IProductService productService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService)
        {
            _logger = logger;
            _operationService = operationService;
            _userSailPlayService = userSailPlayService;
            _orderUserService = orderUserService;
            _orderDiscountService = orderDiscountService;
            _orderPaymentService = orderPaymentService;
            _productService = productService;
            _configurationService = configurationService;
        }

        /// <summary>
        ///     Сервис лояльности
        /// </summary>
        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        /// <inheritdoc />
        public bool IsPrimary => false;

        /// <inheritdoc />
        public override object InitializeLifetimeService()
        {
            // A null lease keeps this MarshalByRefObject alive across the remoting boundary for as
            // long as it is referenced, rather than letting it expire after the default lease
            // time.
            return null;
        }

        /// <inheritdoc />
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            // Started before the configuration check, so the elapsed time logged at the end, or in
            // the outer catch, covers the whole method.
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // The configuration is read on every call; when PrintAdditionalInformation is off, an
            // empty result is returned and no loyalty data is requested.
            if (!_configurationService.Get().PrintAdditionalInformation)
            {
                return new BeforeDoCheckActionResult();
            }

            try
            {
                // orderInfo, for example "15/" followed by the order Guid, prefixes this call's
                // log entries and the timing helpers' warnings.
                var orderInfo = string.Format("{0}/{1}", chequeTask.OrderNumber, chequeTask.OrderId);
                _logger.Information("[{orderInfo}] - {MethodName} {@Device}", orderInfo, nameof(BeforeDoCheckAction), device);

                if (chequeTask == null)
                {
                    return null;
                }

                // The same order object feeds the loyalty calculation, the points, discount and
                // guest lookups below.
                var order = ExecuteMethodWithStopwatch(orderInfo, "Get current order", () => _operationService.GetOrderById(chequeTask.OrderId));
                // Root element that every section appends to; the finished element becomes the
                // markup of the returned document.
                var afterCheque = new XElement("left");

                var calc = ExecuteMethodWithStopwatch(orderInfo, "Get CalcData", () => LoyaltyService.GetCalc(order, null));
                // Without a calculation whose Status is Ok, the method returns null before any
                // section runs, so nothing is added to the cheque.
                if (calc == null || calc.Status != ResponceStatus.Ok)
                {
                    return null;
                }

                // points, printed as written-off bonuses, and discount are read once here and
                // reused by both the totals section and the guest balance section.
                var points = ExecuteMethodWithStopwatch(orderInfo, "Get points", () => _orderPaymentService.GetPointsCount(order));
                var discount = ExecuteMethodWithStopwatch(orderInfo, "Get discount", () => _orderDiscountService.GetOrderDiscount(order));

                // Подробнее о заказе
                try
                {
                    ExecuteMethodWithStopwatch(orderInfo, "Add about order to cheque", () =>
                    {
                        // With no text blocks, even the heading is left out.
                        if (!calc.Cart.TextBlocks.Any())
                        {
                            return;
                        }

                        afterCheque.Add(new XElement("line"));
                        afterCheque.Add(new XElement("left", "Подробнее о заказе:"));
                        calc.Cart.TextBlocks
                            .Select((text, index) => new { text, index })
                            .ToList()
                            .ForEach(item =>
                            {
                                afterCheque.Add(new XElement("left", item.text.Value));
                                // An "np" element goes between blocks but not after the last one:
                                // with three blocks (indexes 0, 1, 2) it follows 0 and 1 only,
                                // because Count 3 equals index + 1 only for index 2.
                                if (calc.Cart.TextBlocks.Count != item.index + 1)
                                {
                                    afterCheque.Add(new XElement("np"));
                                }
                            });
                    });
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }

                // Подарки
                try
                {
                    // A gift is a position whose new price is zero while its original price is
                    // not: Price 150 with NewPrice 0 qualifies, Price 0 with NewPrice 0 does not.
                    // The Where is lazy, so the timing here covers only building the query; the
                    // filter actually runs at Any and ToList.
                    var positions = ExecuteMethodWithStopwatch(orderInfo, "Get positions",
                        () => calc.Cart.Positions.Where(item => item.NewPrice == decimal.Zero && item.Price != decimal.Zero));
                    if (positions.Any())
                    {
                        ExecuteMethodWithStopwatch(orderInfo, "Add gifts to cheque", () =>
                        {
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("left", "Подарки:"));
                            positions.ToList().ForEach(item =>
                            {
                                // Prefers the name from the product service, looked up by the
                                // cart's Sku, and falls back to the cart's own name when the
                                // lookup gives null; an exception here ends the whole gifts
                                // section through the catch below.
                                var product = _productService.GetProductByIdentifier(item.Product.Sku);
                                afterCheque.Add(new XElement("left", " " + (product?.Name ?? item.Product.Name)));
                            });
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }

                // Скидки и списанные бонусы
                try
                {
                    // Example: discount 120.5 and points 50 give totalDiscount 170.5, printed as
                    // "-50" (no format string, so the decimal's own scale), "-120.50" and
                    // "-170.50". With both at zero the section is skipped entirely.
                    var totalDiscount = discount + points;
                    if (totalDiscount > decimal.Zero)
                    {
                        afterCheque.Add(new XElement("line"));
                        if (points > decimal.Zero)
                        {
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Списано бонусов:"),
                                new XAttribute("right", string.Format("-{0}", points))));
                        }

                        if (discount > decimal.Zero)
                        {
                            ExecuteMethodWithStopwatch(orderInfo, "Add discount to cheque", () =>
                            {
                                afterCheque.Add(new XElement("pair",
                                    new XAttribute("left", "Скидка по акциям:"),
                                    new XAttribute("right", string.Format("-{0:0.00}", discount))));
                                // Lists every position whose price went down, gifts included: a
                                // gift with Price 150 and NewPrice 0 also appears here as
                                // "-150.00".
                                calc.Cart.Positions
                                    .Where(item => item.Price - item.NewPrice > decimal.Zero)
                                    .ToList()
                                    .ForEach(item =>
                                    {
                                        var itemDiscount = item.Price - item.NewPrice;
                                        var name = "";
                                        // Name lookups are caught per position, so a failed lookup
                                        // still prints the line with an empty name and the rest of
                                        // the list continues.
                                        try
                                        {
                                            name = _productService.GetProductByIdentifier(item.Product.Sku)?.Name ?? item.Product.Name;
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Error(ex, ex.Message);
                                        }

                                        afterCheque.Add(new XElement("pair",
                                            new XAttribute("left", string.Format(" {0}", name)),
                                            new XAttribute("right", string.Format("-{0:0.00}", itemDiscount))));
                                    });
                            });
                        }

                        afterCheque.Add(new XElement("line"));
                        afterCheque.Add(new XElement("pair",
                            new XAttribute("left", "Итого скидка:"),
                            new XAttribute("right", string.Format("-{0:0.00}", totalDiscount))));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }

                // Бонусы гостя
                try
                {
                    // A null user skips the balance section; markup from the earlier sections is
                    // still returned.
                    var user = ExecuteMethodWithStopwatch(orderInfo, "Get UserData", () => _orderUserService.GetUserData(order, false));
                    if (user != null)
                    {
                        ExecuteMethodWithStopwatch(orderInfo, "Add User data to cheque", () =>
                        {
                            afterCheque.Add(new XElement("line"));
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Бонусов (до операции):"),
                                new XAttribute("right", user.Points.Total.ToString())));
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Накоплено бонусов:"),
                                new XAttribute("right", calc.Cart.TotalPoints.ToString())));
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Списано бонусов:"),
                                new XAttribute("right", points.ToString("0"))));
                            afterCheque.Add(new XElement("line"));

                            // Balance after = before − written off + accrued, for example 300 − 50
                            // + 20 = 270; the cast to int drops any fraction, so 270.9 prints as
                            // 270.
                            var pointsAfter = (int)(user.Points.Total - points + calc.Cart.TotalPoints);
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", "Бонусов (после операции):"),
                                new XAttribute("right", pointsAfter.ToString())));
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }

                stopwatch.Stop();
                _logger.Information("[{OrderNum}:{OrderId}] - {MethodName} executing time method: {Elapsed}",
                    chequeTask.OrderNumber, chequeTask.OrderId, nameof(BeforeDoCheckAction), stopwatch.Elapsed);

                // Returned as a single document; if every section failed, its markup is just the
                // empty root element.
                return new BeforeDoCheckActionResult
                {
                    AfterCheque = new List<Document>
                    {
                        new Document { Markup = afterCheque }
                    }
                };
            }
            catch (Exception ex)
            {
                // Failures outside the sections, such as loading the order or the loyalty
                // calculation, land here; the empty result lets the cheque proceed without the
                // extra document, and Elapsed is read while the stopwatch is still running.
                _logger.Error(ex, ex.Message);
                _logger.Information("[{OrderNum}:{OrderId}] - {MethodName} executing time method: {Elapsed}",
                    chequeTask.OrderNumber, chequeTask.OrderId, nameof(BeforeDoCheckAction), stopwatch.Elapsed);
                return new BeforeDoCheckActionResult();
            }
        }

        /// <summary>
        /// Runs func, measures it and warns when it took over two seconds, passing the result
        /// through unchanged; an exception from func propagates without the warning and is handled
        /// by the caller's try/catch.
        /// </summary>
        private T ExecuteMethodWithStopwatch<T>(string orderInfo, string funcInfo, Func<T> func)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            var result = func();
            stopwatch.Stop();
            if (stopwatch.Elapsed > TimeSpan.FromSeconds(2))
            {
                _logger.Warning("[{order}] - to very loong executing method\r\nExecute: {info}\r\nElapsed: {elapsed}", orderInfo, funcInfo, stopwatch.Elapsed);
            }

            return result;
        }

        /// <summary>
        /// Counterpart of the generic overload for steps with no result, used for the
        /// markup-building lambdas.
        /// </summary>
        private void ExecuteMethodWithStopwatch(string orderInfo, string funcInfo, Action action)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            action();
            stopwatch.Stop();
            if (stopwatch.Elapsed > TimeSpan.FromSeconds(2))
            {
                _logger.Warning("[{order}] - to very loong executing method\r\nExecute: {info}\r\nElapsed: {elapsed}", orderInfo, funcInfo, stopwatch.Elapsed);
            }
        }

        /// <inheritdoc />
        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        /// <inheritdoc />
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
        }
    }
}
