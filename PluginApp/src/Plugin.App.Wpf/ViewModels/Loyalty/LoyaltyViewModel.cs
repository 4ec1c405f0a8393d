/*
 * Drives a loyalty screen for one order. It shows the customer's profile, bonus points and promo
 * code, lets the cashier write off points or add a promo code, and routes to the offers, order
 * history, points history and privilege sub-pages. Each command wraps a void method in an
 * observable that starts that method as a task. The method makes its service calls there and
 * pushes the results into reactive properties through the view's Dispatcher. Load must run first,
 * because it creates the subscription set that logs command errors and listens for changes to this
 * order and for barcode scans. Close, Back and a handled scan dispose that set, which ends those
 * subscriptions.
 */
using Plugin.App.Enums;
using Plugin.App.Extensions;
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Awesome.Worker;
    using Clients.SailPlay;
    using Clients.SailPlay.Models;
    using Interfaces;
    using Models;
    using Plugin.Sdk.Extensions;
    using Plugin.Sdk.Wpf.Commands;
    using Plugin.Sdk.Wpf.Controls;
    using Plugin.Sdk.Wpf.Interfaces;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Common;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.UI;
    using Serilog;
    using Services.SailPlay;
    using Splat;
    using Action = System.Action;
    using ViewManagerExtensions = Plugin.App.Extensions.ViewManagerExtensions;

    /// <summary>
    /// Acts both as a routed page inside the host screen's router and as a screen itself, owning a
    /// nested Router for its own sub-pages.
    /// </summary>
    public class LoyaltyViewModel : ReactiveObject, IRoutableViewModel, IScreen
    {
        private readonly Serilog.ILogger _logger;
        private readonly IViewService _viewService;
        /// <summary>
        /// Used for provisional points: it is read in Load, added to in ApplyPoints and cleared
        /// whenever the order changes.
        /// </summary>
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IOrderCouponService _couponService;
        
        private readonly IOrderUserService _userService;
        
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        /// <summary>
        /// Same service type as _loyaltySailPlayService but injected separately; this instance
        /// supplies the maximum points and checks promo codes.
        /// </summary>
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IOperationService _operationService;
        private readonly IDialogNotifyService _notifyService;
        /// <summary>
        /// Its TryHandleAndNavigate result tells OnScan whether the scanned value was consumed and
        /// navigation took place.
        /// </summary>
        private readonly IQuickCheckinService _quickCheckinService;
        private readonly IValidateService _validateService;
        private readonly INotificationService _notificationService;
        private readonly IOrder _order;
        /// <summary>
        /// Callback that sets WindowVisible; it is handed to TagsViewModel so that view model can
        /// show or hide this window.
        /// </summary>
        private readonly Action<bool> _visibilityChange;
        /// <summary>
        /// Carries the OpenKind that decides where Back navigates; with the default value the
        /// ordinary back navigation is used.
        /// </summary>
        private readonly WindowOptions _windowOptions;
        /// <summary>
        /// Null until Load runs; holds the command error handlers and the order-change and scan
        /// subscriptions so they can be torn down together.
        /// </summary>
        private CompositeDisposable? _disposables;

        public LoyaltyViewModel(
            Serilog.ILogger logger,
            IViewService viewService,
            ILoyaltySailPlayService loyaltySailPlayService,
            IOrderCouponService couponService,
            INotificationService notificationService,
            IOrderUserService userService,
            IOrderPaymentService paymentService,
            ISailPlayUserService sailPlayUserService,
            ILoyaltySailPlayService loyaltyService,
            IOperationService operationService,
            IViewManager viewManager,
            IDialogNotifyService notifyService,
            IQuickCheckinService quickCheckinService,
            IValidateService validateService,
            IOrder order,
            IScreen screen,
            WindowOptions windowOptions = default)
        {
            _logger = logger;
            _viewService = viewService;
            _loyaltySailPlayService = loyaltySailPlayService;
            _couponService = couponService;
            _userService = userService;
            _paymentService = paymentService;
            _sailPlayUserService = sailPlayUserService;
            _loyaltyService = loyaltyService;
            _operationService = operationService;
            ViewManager = viewManager;
            _notifyService = notifyService;
            _quickCheckinService = quickCheckinService;
            _validateService = validateService;
            _notificationService = notificationService;
            _order = order;
            HostScreen = screen;
            _visibilityChange = v =>
            {
                WindowVisible = v;
            };
            // The window starts visible as soon as the view model is built.
            _visibilityChange(true);
            _windowOptions = windowOptions;
            // Back is enabled only while the host router has at least one page on its navigation
            // stack.
            CanBackObservable = this
               .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
               .Select(count => count > 0);

            // Apply points is enabled whenever the entered amount differs from the amount already
            // applied, e.g. 150 entered against 0 applied.
            CanApplyPointsObservable = this
               .WhenAnyValue(x => x.AppliedPoints, x => x.Points, CanApplyPoints);

            // Re-evaluated only when OrderCoupon or Promocode change, so the order's Bill status
            // is read at those moments rather than tracked live.
            CanApplyPromocodeObservable = this
               .WhenAnyValue(x => x.OrderCoupon, x => x.Promocode, CanApplyPromocode);
            // Each command runs the matching ...Observable method, which starts the real work only
            // when the command is executed.
            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            ShowOrdersHistoryCommand = ReactiveCommand
                .CreateFromObservable(ShowOrdersHistoryObservable);
            ShowPointsHistoryCommand = ReactiveCommand
                .CreateFromObservable(ShowPointsHistoryObservable);
            ShowPrivilegeCommand = ReactiveCommand
                .CreateFromObservable(ShowPrivilegeObservable);
            ShowOffersCommand = ReactiveCommand.CreateFromObservable(ShowOffersObservable);
            CloseCommand = ReactiveCommand
                .CreateFromObservable(CloseObservable);
            // Back, ApplyPoints and ApplyPromocode commands are disabled while their can-execute
            // observable yields false; the other commands are always enabled.
            BackCommand = ReactiveCommand.CreateFromObservable(
                BackObservable,
                CanBackObservable);
            ApplyPointsCommand = ReactiveCommand.CreateFromObservable(
                ApplyPointsObservable,
                CanApplyPointsObservable);
            ApplyPromocodeCommand = ReactiveCommand.CreateFromObservable(
                ApplyPromocodeObservable,
                CanApplyPromocodeObservable);
        }

        /// <summary>
        /// Имя клиента.
        /// </summary>
        [Reactive]
        public string FirstName { get; set; }

        /// <summary>
        /// Фамилия.
        /// </summary>
        [Reactive]
        public string MiddleName { get; set; }

        /// <summary>
        /// Дата рождения.
        /// </summary>
        [Reactive]
        public string BirthDay { get; set; }

        /// <summary>
        /// Телефон.
        /// </summary>
        [Reactive]
        public string Phone { get; set; }

        /// <summary>
        /// Карта лояльности.
        /// </summary>
        [Reactive]
        public string Card { get; set; }

        /// <summary>
        /// Текущее количество баллов.
        /// </summary>
        [Reactive]
        public decimal PointsBalance { get; set; }

        /// <summary>
        /// Максимальное количество баллов.
        /// </summary>
        [Reactive]
        public decimal MaxPoints { get; set; }

        /// <summary>
        /// Количество баллов для списывания.
        /// </summary>
        [Reactive]
        public decimal Points { get; set; }

        /// <summary>
        /// Актуальное количество начисленных баллов.
        /// </summary>
        [Reactive]
        public decimal AppliedPoints { get; set; }

        /// <summary>
        /// Промокод.
        /// </summary>
        [Reactive]
        public string Promocode { get; set; }

        /// <summary>
        /// Актуальный промокод заказа.
        /// </summary>
        [Reactive]
        public string OrderCoupon { get; set; }

        /// <summary>
        /// Текст статуса баллов.
        /// </summary>
        [Reactive]
        public string PointsStatusText { get; set; }

        /// <summary>
        /// Статус баллов.
        /// </summary>
        [Reactive]
        public StatusPanelState PointsState { get; set; }

        /// <summary>
        /// Текст статуса промокода.
        /// </summary>
        [Reactive]
        public string PromoCodeStatusText { get; set; }

        /// <summary>
        /// Статус промокода.
        /// </summary>
        [Reactive]
        public StatusPanelState PromocodeState { get; set; }

        /// <summary>
        /// Показывать процедуру предоставленные скидки.
        /// </summary>
        [Reactive]
        public bool IsShowOffers { get; set; }

        /// <summary>
        /// Показывать процедуру истории заказов.
        /// </summary>
        [Reactive]
        public bool IsShowOrdersHistory { get; set; }

        /// <summary>
        /// Показывать процедуру истории бонусных баллов.
        /// </summary>
        [Reactive]
        public bool IsShowPointsHistory { get; set; }

        /// <summary>
        /// Показывать процедуру прав пользователя.
        /// </summary>
        [Reactive]
        public bool IsShowPrivilege { get; set; }

        /// <summary>
        /// Отображать окно.
        /// </summary>
        [Reactive]
        public bool WindowVisible { get; set; }

        /// <summary>
        /// ViewModel тегов пользователя.
        /// </summary>
        [Reactive]
        public TagsViewModel TagsVM { get; set; }

        /// <summary>
        /// Null when HostScreen is not an AppRouterScreen; OnScan guards this with ?., while the
        /// other methods call Invoke inside their try blocks, where any failure is logged.
        /// </summary>
        public System.Windows.Threading.Dispatcher Dispatcher
            => (HostScreen as AppRouterScreen)?.View.Dispatcher;
        public string UrlPathSegment => "ActionChoiceView";
        public IScreen HostScreen { get; }
        public IViewManager ViewManager { get; }
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowOffersCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowOrdersHistoryCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowPointsHistoryCommand { get; }
        public ReactiveCommand<Unit, Unit> ShowPrivilegeCommand { get; }
        public ReactiveCommand<Unit, Unit> CloseCommand { get; }
        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenTagsEditCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyPointsCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyPromocodeCommand { get; }
        public ICommand OpenCommand { get; }
        public IObservable<bool> CanBackObservable { get; }
        public IObservable<bool> CanApplyPointsObservable { get; }
        public IObservable<bool> CanApplyPromocodeObservable { get; }

        /// <summary>
        /// Nested router for the offers, history and privilege sub-pages; each Show method resets
        /// it to a single page.
        /// </summary>
        public RoutingState Router { get; } = new RoutingState();

        /// <summary>
        /// Handles a scanned barcode only while this page is the current one in the host router;
        /// otherwise the scan is ignored.
        /// </summary>
        public void OnScan(string value)
        {
            if (HostScreen.Router.GetCurrentViewModel() != this)
            {
                return;
            }
            try
            {
                Dispatcher?.Invoke(() =>
                {
                    // The quick check-in service navigates on the UI thread; when it reports the
                    // value as handled, this page's subscriptions are disposed because another
                    // page has taken over.
                    if (_quickCheckinService.TryHandleAndNavigate(
                        value,
                        _order,
                        ViewManager,
                        _operationService,
                        HostScreen)) { _disposables?.Dispose(); };
                });
            }
            catch (Exception ex)
            {
                // Exceptions raised inside the Invoke delegate surface here and are only logged.
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Загрузка.
        /// </summary>
        public void Load()
        {
            // Service calls run on the task's own thread, and only the property writes are
            // marshalled to the UI; one try covers every step, so any failure is logged and the
            // finally block still updates the progress text and starts tag loading.
            try
            {
                // команды и события
                _disposables = new CompositeDisposable
                {
                    LoadCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            // Subscribing to ThrownExceptions keeps command failures from reaching
                            // ReactiveUI's default exception handler; each handler below only logs
                            // the exception with its message.
                            _logger.Error(ex, ex.Message);
                        }),
                    ShowOffersCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    ShowOrdersHistoryCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    ShowPointsHistoryCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    ShowPrivilegeCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    CloseCommand.ThrownExceptions.Subscribe(ex =>
                    {
                        _logger.Error(ex, ex.Message);
                    }),
                    BackCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    ApplyPointsCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),
                    ApplyPromocodeCommand.ThrownExceptions.Subscribe(ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),

                    _notificationService.OrderChanged
                        .Where(item => item.Entity.Id == _order.Id)
                        .Subscribe(OnOrderChanged),
                    _notifyService.BarcodeScanned
                        .Where(q => !string.IsNullOrEmpty(q))
                        .Subscribe(OnScan)
                };
                ViewManager.SafeChangeProgressBarMessage(
                    "Получение информации о пользователе.",
                    _disposables,
                    _logger);
                // All four reads finish before any property is set, so the view receives user,
                // points and coupon values together in one Invoke.
                var userData = _userService.GetUserData(_order, true);
                var points = _loyaltySailPlayService.GetProvisionalPoints(_order);
                var pointsMax = _loyaltyService.GetPointsMax(_order);
                var coupon = _couponService.GetCoupon(_order);

                Dispatcher.Invoke(() =>
                {
                    FirstName = userData.FirstName;
                    MiddleName = userData.MiddleName;
                    // A missing birth date shows a fixed placeholder text; otherwise the date is
                    // formatted as day.month.year.
                    BirthDay = userData
                        .BirthDate?
                        .ToString("dd.MM.yyyy") ?? "не указана";
                    // Every plus sign is stripped and a single one is prefixed, so "123" and
                    // "+123" both display as "+123"; a null or empty phone displays as empty.
                    Phone = !string.IsNullOrEmpty(userData.Phone)
                        ? $"+{userData.Phone.Replace("+", "")}"
                        : string.Empty;
                    Card = userData.OriginUserId;
                    PointsBalance = userData.Points.Total;
                    MaxPoints = pointsMax;
                    // With provisional points already on the order, e.g. 50, Points shows 50 and
                    // equals AppliedPoints, so apply stays disabled until the amount is edited;
                    // with none, Points is prefilled with the maximum, e.g. 150 against 0 applied,
                    // so apply is enabled.
                    Points = points > 0 ? points : pointsMax;
                    AppliedPoints = points;
                    // Promocode and OrderCoupon start out equal, which keeps the promo code
                    // command disabled until a different code is typed.
                    Promocode = coupon;
                    OrderCoupon = coupon;
                    // An order in Bill status gets a hint about the pre-check, and
                    // CanApplyPromocode blocks the command in that state.
                    if (_order.Status.Equals(OrderStatus.Bill))
                    {
                        PromoCodeStatusText = "Для добавления промокода снимите пречек";
                    }

                    // The offers flag starts on and the other three flags start off.
                    IsShowOffers = true;
                    IsShowOrdersHistory = false;
                    IsShowPointsHistory = false;
                    IsShowPrivilege = false;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                // Runs even when loading failed, so the progress text is always replaced.
                ViewManager.SafeChangeProgressBarMessage(
                    "Подождите пожалуйста.",
                    _disposables,
                    _logger);
                // The returned task is not awaited; tags load in the background after the fields
                // above have been set.
                LoadTags();
            }
        }

        public Task LoadTags()
        {
            return Task.Run(() =>
            {
                    // TagsViewModel receives the current Phone and Card, so it depends on Load
                    // having filled them; after a failed load it gets whatever values those
                    // properties hold.
                    TagsVM = new TagsViewModel(_logger, _viewService, ViewManager, _sailPlayUserService, _order, Phone, Card, HostScreen, _visibilityChange);
            });
        }
        public IObservable<Unit> LoadObservable()
        {
            // Observable.StartAsync wraps the started task, and the command completes when the
            // task does; every ...Observable method below follows the same pattern.
            return Observable
                .StartAsync(() => Task.Factory.StartNew(Load), RxApp.MainThreadScheduler);
        }

        public void Close()
        {
            try
            {
                // Ends the subscriptions first, so no scan or order change is handled while the
                // window closes.
                _disposables?.Dispose();
                // Disposes the first action-choice page found on the host stack, if there is one,
                // and then closes the hosting window.
                Dispatcher.Invoke(() =>
                {
                    (HostScreen.Router.NavigationStack
                        .FirstOrDefault(item => item is ActionChoiceViewModel) as
                             ActionChoiceViewModel)?.Dispose();
                    (HostScreen as AppRouterScreen)?.View.Close();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> CloseObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(Close), RxApp.MainThreadScheduler);
        }

        public void Back()
        {
            try
            {
                _disposables.Dispose();
                Dispatcher.Invoke(() =>
                {
                    // When the page was opened by quick check-in, Back opens the action choice
                    // dialog instead of popping the host router.
                    if (_windowOptions.OpenKind == OpenKind.QuickCheckin)
                    {
                        _viewService.NavigateToActionChoiceDialog(
                                HostScreen,
                                ViewManager,
                                _operationService,
                                _order);
                        return;
                    }
                    // Otherwise the host router's NavigateBack is executed to return to the
                    // previous page.
                    HostScreen.Router.NavigateBack.Execute().RunAsync();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> BackObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(Back), RxApp.MainThreadScheduler);
        }

        public void ShowTags()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    Router.NavigateAndReset.Execute(_viewService
                        .NavigateToPointsHistory(Router, HostScreen, _order)).Subscribe();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public void ShowPointsHistory()
        {
            try
            {
                Dispatcher.Invoke(()=>
                {
                    // NavigateAndReset clears the nested stack and shows the points history page
                    // built by the view service; the Subscribe call is what triggers execution.
                    Router.NavigateAndReset.Execute(_viewService
                        .NavigateToPointsHistory(Router, HostScreen, _order)).Subscribe();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> ShowPointsHistoryObservable()
        {
            return Observable
                .StartAsync(() =>
                        Task.Factory.StartNew(ShowPointsHistory),
                    RxApp.MainThreadScheduler);
        }

        public void ShowOrdersHistory()
        {
            try
            {
                Dispatcher.Invoke(()=>
                {
                    // Same reset pattern as above, showing the order history page instead.
                    Router.NavigateAndReset.Execute(_viewService
                        .NavigateToOrdersHistory(Router, HostScreen, _order)).Subscribe();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> ShowOrdersHistoryObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(ShowOrdersHistory),
                    RxApp.MainThreadScheduler);
        }

        public void ShowPrivilege()
        {
            try
            {
                Dispatcher.Invoke(()=>
                {
                    // Same reset pattern as above, showing the user privilege page.
                    Router.NavigateAndReset.Execute(_viewService
                        .NavigateToUserPrivilege(Router, HostScreen, _order)).Subscribe();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        public IObservable<Unit> ShowPrivilegeObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(ShowPrivilege),
                    RxApp.MainThreadScheduler);
        }

        public void ShowOffers()
        {
            try
            {
                Dispatcher.Invoke(()=>
                {
                    // Same reset pattern as above, showing the offers page; unlike the other
                    // pages, it also receives the operation service.
                    Router.NavigateAndReset.Execute(_viewService
                        .NavigateToOffers(Router, HostScreen, _operationService, _order)).Subscribe();
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
        public IObservable<Unit> ShowOffersObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(ShowOffers), RxApp.MainThreadScheduler);
        }

        public void ApplyPoints()
        {
            try
            {
                // Amounts above the maximum are capped, e.g. 200 with a maximum of 150 applies
                // 150; smaller values pass through unchanged.
                var points = Points > MaxPoints ? MaxPoints : Points;
                _loyaltySailPlayService.AddProvisionalPoints(points, _order);
                // Re-reading after the add makes AppliedPoints reflect what the service recorded
                // rather than the amount requested.
                var provisionalPoints = _loyaltySailPlayService.GetProvisionalPoints(_order);
                Dispatcher.Invoke(() =>
                {
                    // Writing back the capped amount shows the cashier what was actually sent, and
                    // when it equals the recorded value the apply command disables itself.
                    Points = points;
                    AppliedPoints = provisionalPoints;
                    PointsStatusText = $"Баллы были добавлены в заказ";
                    PointsState = StatusPanelState.Success;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                // On failure the exception text goes into the status panel, while Points and
                // AppliedPoints keep their previous values.
                Dispatcher.Invoke(() =>
                {
                    PointsStatusText = $"Неудалось добавить баллы в заказ: {ex.Message}";
                    PointsState = StatusPanelState.Error;
                });
            }
        }

        public IObservable<Unit> ApplyPointsObservable()
        {
            return Observable
                .StartAsync(() => Task.Factory.StartNew(ApplyPoints), RxApp.MainThreadScheduler);
        }

        public void ApplyPromocode()
        {
            try
            {
                // The check uses the displayed phone, which carries the plus sign added in Load.
                var promocodeStatus = _loyaltyService.CheckPromocode(Promocode, Phone);
                if(promocodeStatus == LoyaltySailPlayService.PromocodeStatus.Ok)
                {
                    // The coupon is added to an order freshly read by id rather than to the held
                    // _order instance.
                    var orderCheckCopy = _operationService.GetOrderById(_order.Id);
                    var coupon = _couponService.AddCoupon(orderCheckCopy, Promocode, _operationService);
                    Dispatcher.Invoke(() =>
                    {
                        // The returned coupon becomes OrderCoupon; when it matches Promocode, the
                        // apply command is disabled again.
                        OrderCoupon = coupon;
                        PromoCodeStatusText = $"Промокод был добавлен.";
                        PromocodeState = StatusPanelState.Success;
                    });
                    // The status text is read after Invoke has returned, so it already holds the
                    // new message.
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                    return;
                }

                if(promocodeStatus == LoyaltySailPlayService.PromocodeStatus.NotFound)
                {
                    Dispatcher.Invoke(() =>
                    {
                        PromoCodeStatusText = $"Промокод не был найден.";
                        PromocodeState = StatusPanelState.Error;
                    });
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                    return;
                }
                if(promocodeStatus == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
                {
                    Dispatcher.Invoke(() =>
                    {
                        PromoCodeStatusText = $"Промокод не доступен.";
                        PromocodeState = StatusPanelState.Error;
                    });
                    _operationService.AddWarningMessage(PromoCodeStatusText);
                    return;
                }
                // Any status other than the three handled above ends with the generic not-added
                // message.
                Dispatcher.Invoke(() =>
                {
                    PromoCodeStatusText = $"Промокод не был добавлен.";
                    PromocodeState = StatusPanelState.Error;
                });
                _operationService.AddWarningMessage(PromoCodeStatusText);
            }
            catch (Exception ex)
            {
                // Exceptions only update the status panel; no warning message goes to the
                // operation service on this path.
                _logger.Error(ex, ex.Message);
                Dispatcher.Invoke(() =>
                {
                    PromoCodeStatusText = $"Неудалось добавить промокод: {ex.Message}";
                    PromocodeState = StatusPanelState.Error;
                });
            }
        }

        public IObservable<Unit> ApplyPromocodeObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(ApplyPromocode),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Определить, можно ли применить указанный промокод к заказу.
        /// </summary>
        /// <param name="orderCoupon">Промокод заказа.</param>
        /// <param name="promocode">Введённый промокод.</param>
        /// <returns>True - можно применить, False - нельзя.</returns>
        private bool CanApplyPromocode(
            string orderCoupon,
            string promocode)
        {
            // While the order is in Bill status, no promo code can be applied, whatever text has
            // been entered.
            if (_order.Status.Equals(OrderStatus.Bill))
            {
                return false;
            }
            // Otherwise a code can be applied only when it differs from the order's current
            // coupon; a null entry against a null coupon counts as equal.
            return promocode != orderCoupon;
        }

        private bool CanApplyPoints(
            decimal appliedPoints,
            decimal points)
        {
            // Decimal equality compares values, so 150.0 and 150 count as equal and keep the
            // command disabled.
            return points != appliedPoints;
        }

        /// <summary>
        /// Runs for each change notification about this order and rebuilds the points section from
        /// fresh values.
        /// </summary>
        private void OnOrderChanged(EntityChangedEventArgs<IOrder> entity)
        {
            try
            {
                // The maximum is computed from a copy read by the changed entity's id, while the
                // coupon is read from the held _order.
                var copyOrder = _operationService.GetOrderById(entity.Entity.Id);
                var pointsMax = _loyaltyService.GetPointsMax(copyOrder);
                var coupon = _couponService.GetCoupon(_order);
                // Provisional points are cleared on every change, so any write-off has to be
                // applied again afterward.
                _loyaltySailPlayService.ClearProvisionalPoints(_order);
                Dispatcher.Invoke(() =>
                {
                    OrderCoupon = coupon;
                    MaxPoints = pointsMax;
                    // E.g. a new maximum of 120 gives Points 120 and AppliedPoints 0, which
                    // re-enables apply points whenever the maximum is not zero.
                    Points = MaxPoints;
                    AppliedPoints = 0;
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }
    }
}
