/*
 * View model for a screen that shows the coupon already on an order and lets the user enter and
 * apply a promo code, reacting to barcode scans as well. Each command runs a synchronous method on
 * a thread-pool task and pushes property changes back to the UI thread through Dispatcher.Invoke.
 * Load must run first, because it creates _disposables, which holds the scan subscription and the
 * command error loggers. Close and Back dispose that set before leaving the screen. ApplyPromocode
 * checks the code with the loyalty service, attaches it to the order and reports the outcome both
 * on screen and as an order warning.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Autofac;
using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;
using Splat;

namespace Plugin.App.Wpf.ViewModels
{
    public class AnonymousPromocodeViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IScreen
    {
        private readonly ILogger _logger;

        private readonly IOrderCouponService _couponService;
        private readonly ICredentials _credentials;
        private readonly IOrderUserService _userService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IOperationService _operationService;
        private readonly IViewService _viewService;
        private readonly IValidateService _validateService;
        private readonly IQuickCheckinService _quickCheckinService;
        private readonly IDialogNotifyService _notifyService;
        private readonly IOrder _order;
        private readonly WindowOptions _windowOptions;
        
        /// <summary>
        /// Created in Load and disposed by Close, Back, or a scan that navigates away. Until Load
        /// has run it is null, so Close and Back throw inside their try blocks and only log the
        /// error.
        /// </summary>
        private CompositeDisposable _disposables;
        
        /// <summary>
        /// Promocode is the text being edited and OrderCoupon is the coupon currently on the order.
        /// When the two differ, ignoring case, the apply command can be enabled.
        /// </summary>
        [Reactive] public string Promocode { get; set; }
        [Reactive] public string OrderCoupon { get; set; }
        [Reactive] public string PromoCodeStatusText { get; set; }
        [Reactive] public StatusPanelState PromocodeState { get; set; }

        /// <summary>
        /// Assumes HostScreen is an AppRouterScreen with a view. For any other screen the cast
        /// yields null and reading this property throws.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;
        
        public string UrlPathSegment => "ActionChoiceView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }

        private IObservable<bool> CanBackObservable { get; }
        private IObservable<bool> CanApplyPromocodeObservable { get; }

        #region IScreen Members
        
        /// <summary>
        /// The Router associated with this Screen.
        /// </summary>
        public RoutingState Router { get; }
        
        #endregion IScreen Members

        public AnonymousPromocodeViewModel(
            ILogger logger,
            IOrderCouponService couponService,
            ICredentials credentials,
            IOrderUserService userService,
            IOrderPaymentService paymentService,
            ISailPlayUserService sailPlayUserService,
            ILoyaltySailPlayService loyaltyService,
            IOperationService operationService,
            IViewManager viewManager,
            IViewService viewService,
            IValidateService validateService,
            IQuickCheckinService quickCheckinService,
            IDialogNotifyService notifyService,
            IOrder order,
            IScreen screen,
            WindowOptions windowOptions = default)
        {
            // This own router only satisfies IScreen; every navigation in this class goes through
            // HostScreen.Router instead.
            Router = new RoutingState();
            _logger = logger;
            _couponService = couponService;
            _credentials = credentials;
            _userService = userService;
            _paymentService = paymentService;
            _sailPlayUserService = sailPlayUserService;
            _loyaltyService = loyaltyService;
            _operationService = operationService;
            _viewService = viewService;
            _validateService = validateService;
            _quickCheckinService = quickCheckinService;
            _notifyService = notifyService;
            _order = order;
            _windowOptions = windowOptions;
          
            ViewManager = viewManager;
            HostScreen = screen;

            // Back is enabled only while the host navigation stack holds at least one entry.
            CanBackObservable = this.WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count).Select(count => count > 0);
            // The order status is read inside the selector, so a change to Bill status takes
            // effect only when OrderCoupon or Promocode next changes.
            CanApplyPromocodeObservable = this.WhenAnyValue(x => x.OrderCoupon, x => x.Promocode, CanApplyPromocode);
            
            // Load and Continue have no can-execute gate. Back and Apply are gated by the
            // observables above. The exception subscriptions for all four commands are made in
            // Load.
            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            ContinueCommand = ReactiveCommand.CreateFromObservable(CloseObservable);
            BackCommand = ReactiveCommand.CreateFromObservable(BackObservable, CanBackObservable);
            ApplyPromocodeCommand = ReactiveCommand.CreateFromObservable(ApplyPromocodeObservable, CanApplyPromocodeObservable);
        }
        
        /// <summary>
        /// Функция обработки события сканирования qr-кода.
        /// </summary>
        public void OnScan(string value)
        {
            // Only the screen currently on top of the host router reacts to a scan, so a screen
            // still in the stack but not shown ignores it.
            if (!ReferenceEquals(HostScreen.Router.GetCurrentViewModel(), this))
            {
                return;
            }

            try
            {
                Dispatcher?.Invoke(() =>
                {
                    // Runs on the UI thread because it may navigate. A true result means the
                    // screen was left, so the subscriptions are dropped and no further scans reach
                    // this instance.
                    var navigate = _quickCheckinService.TryHandleAndNavigate(value, _order, ViewManager, _operationService, HostScreen);
                    if (navigate)
                    {
                        _disposables?.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        private void Load()
        {
            try
            {
                _disposables = new CompositeDisposable
                {
                    _notifyService.BarcodeScanned
                        .Where(q => !string.IsNullOrEmpty(q) && q.Count() > 2)
                        .Subscribe(value => OnScan(value)),
                    LoadCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                    ContinueCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                    BackCommand.ThrownExceptions.Subscribe(ex=> _logger.Error(ex, ex.Message)),
                    ApplyPromocodeCommand.ThrownExceptions.Subscribe(ex=> _logger.Error(ex, ex.Message))
                };
                
                ViewManager.ChangeProgressBarMessage("Подождите пожалуйста.");
                
                var coupon = _couponService.GetCoupon(_order);
                // An order in Bill status only gets a hint to remove the pre-check here.
                // CanApplyPromocode is what actually blocks applying.
                if (_order.Status.Equals(OrderStatus.Bill))
                {
                    PromoCodeStatusText = "Для добавления промокода снимите пречек";
                }
                
                // Setting both properties to the same coupon keeps the apply command disabled
                // until the user edits Promocode.
                Dispatcher.Invoke(() =>
                {
                    Promocode = coupon;
                    OrderCoupon = coupon;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                // Runs in finally, so it happens whether loading succeeded or threw.
                ViewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
            }
        }

        private IObservable<Unit> LoadObservable()
        {
            // Task.Factory.StartNew moves Load off the caller's thread. The observable emits one
            // Unit on RxApp.MainThreadScheduler once Load returns, and Load handles its own
            // errors.
            return Observable.StartAsync(
                async () => await Task.Factory.StartNew(Load),
                RxApp.MainThreadScheduler);
        }

        private void Close()
        {
            try
            {
                // Disposing first stops scan handling and error logging before the window closes.
                _disposables.Dispose();
                Dispatcher.Invoke(CloseAnonymousPromocodeView);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        private IObservable<Unit> CloseObservable()
        {
            return Observable.StartAsync(
                async () => await Task.Factory.StartNew(Close),
                RxApp.MainThreadScheduler);
        }

        private void Back()
        {
            try
            {
                _disposables.Dispose();
                Dispatcher.Invoke(() =>
                {
                    // A screen opened through quick check-in goes to the action choice dialog
                    // instead of popping the navigation stack.
                    if (_windowOptions.OpenKind == OpenKind.QuickCheckin)
                    {
                        _viewService.NavigateToActionChoiceDialog(HostScreen, ViewManager, _operationService, _order);
                    }
                    else
                    {
                        // The NavigateBack command is started and not awaited here.
                        HostScreen.Router.NavigateBack.Execute().RunAsync(default(CancellationToken));
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        private IObservable<Unit> BackObservable()
        {
            return Observable.StartAsync(
                async () => await Task.Factory.StartNew(Back),
                RxApp.MainThreadScheduler);
        }

        private void ApplyPromocode()
        {
            try
            {
                // Only PromocodeStatus.Ok changes the order. Every other status, including any not
                // listed, only updates the status panel and the warning.
                var status = _loyaltyService.CheckPromocode(Promocode);
                if (status == LoyaltySailPlayService.PromocodeStatus.Ok)
                {
                    // The order is fetched again by Id, and that fetched order, not the injected
                    // _order, is what AddCoupon receives.
                    var order = _operationService.GetOrderById(_order.Id);
                    var appliedPromocode = _couponService.AddCoupon(
                        order: order,
                        coupon: Promocode,
                        operationService: _operationService);
                    
                    Dispatcher.Invoke(() =>
                    {
                        // OrderCoupon takes the value AddCoupon returns. If that equals Promocode
                        // ignoring case, the apply command becomes disabled again.
                        OrderCoupon = appliedPromocode;
                        PromoCodeStatusText = "Промокод был добавлен.";
                        PromocodeState = StatusPanelState.Success;
                    });
                    
                    // Dispatcher.Invoke is synchronous, so PromoCodeStatusText already holds the
                    // new text when it is copied into the order warning.
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                }
                else if (status == LoyaltySailPlayService.PromocodeStatus.NotFound)
                {
                    Dispatcher.Invoke(() =>
                    {
                        PromoCodeStatusText = "Промокод не был найден.";
                        PromocodeState = StatusPanelState.Error;
                    });
                    
                    // Same pattern as the success branch: the text is set on the UI thread first
                    // and then reused for the order warning.
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                }
                else if (status == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
                {
                    Dispatcher.Invoke(() =>
                    {
                        PromoCodeStatusText = "Промокод не доступен.";
                        PromocodeState = StatusPanelState.Error;
                    });
                    
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                }
                else
                {
                    // Reached for any status other than Ok, NotFound or NotAvailable.
                    Dispatcher.Invoke(() =>
                    {
                        PromoCodeStatusText = "Промокод не был добавлен.";
                        PromocodeState = StatusPanelState.Error;
                    });
                    
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                }
            }
            catch (RemotingException)
            {
                // ignored
            }
            catch (Exception ex)
            {
                // A RemotingException, caught just above, is swallowed with no log and no status
                // change, so the previous text stays on screen. Every other exception is only
                // logged.
                _logger.Error(ex, ex.Message);
            }
        }
        
        public IObservable<Unit> ApplyPromocodeObservable()
        {
            return Observable.StartAsync(
                async () => await Task.Factory.StartNew(ApplyPromocode), 
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// For example, with OrderCoupon "SALE10", a Promocode of "sale10" returns false and
        /// "SALE20" returns true. A null Promocode returns true while OrderCoupon is non-null, and
        /// false once both are null.
        /// </summary>
        private bool CanApplyPromocode(string orderCoupon, string promocode)
        {
            if (_order.Status.Equals(OrderStatus.Bill))
            {
                return false;
            }
            
            return !string.Equals(promocode, orderCoupon, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disposes the first ActionChoiceViewModel found in the host navigation stack, if there is
        /// one, then closes the host window. Both steps are skipped quietly when the lookup or the
        /// cast yields null.
        /// </summary>
        private void CloseAnonymousPromocodeView()
        {
            (HostScreen.Router.NavigationStack.FirstOrDefault(item => item is ActionChoiceViewModel) as ActionChoiceViewModel)?.Dispose();
            (HostScreen as AppRouterScreen)?.View.Close();
        }
    }
}
