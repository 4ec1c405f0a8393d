/*
 * Backs a routed screen where the cashier picks a loyalty action for the current order or scans a
 * code instead. Each command wraps a synchronous method in an observable that runs it as a task.
 * Each method then moves its work onto the view's dispatcher before touching navigation or bound
 * properties. Load subscribes to barcode scans and configuration changes, and OnScan tries quick
 * check-in, card, phone and promo-code handling in that order. ToPay and Close close the hosting
 * window and dispose the command error subscriptions, while Dispose releases both subscription
 * sets.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Models;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.App.Services.SailPlay;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using Splat;
using IScreen = ReactiveUI.IScreen;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Имплементация <see cref="ActionChoiceViewModel"/>
    /// </summary>
    public class ActionChoiceViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger, IDisposable
    {
        #region Fields

        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOrderPaymentService _paymentService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderCouponService _couponService;
        private readonly ILoyaltySailPlayService _loyaltySailPlayService;
        private readonly IOperationService _operationService;
        private readonly IViewManager _viewManager;
        private readonly IOrder _order;
        /// <summary>
        /// Caller-supplied callback passed on to the guest check-in, registration and new-card
        /// screens; Close also calls it with an OperationCanceledException to report that the
        /// action was cancelled.
        /// </summary>
        private readonly Action<Exception> _onError;
        private readonly IValidateService _validateService;
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;
        private readonly IDialogNotifyService _notifyService;
        private readonly IQuickCheckinService _quickCheckinService;
        
        private const string DefaultStatusMessage = "Выберите действие для использования возможностей программы лояльности";
        /// <summary>
        /// The {0} placeholder receives the scanned value in OnScan's fallback branch, when no user
        /// was attached and the promo-code status matched none of the handled cases.
        /// </summary>
        private const string ErrorStatusMessage = "Гость с номером {0} не найден";
        
        /// <summary>
        /// Holds the ThrownExceptions logging subscriptions made in the constructor. It is also
        /// handed to SafeChangeProgressBarMessage, and ToPay, Close and Dispose dispose it.
        /// </summary>
        private readonly CompositeDisposable _disposables;
        /// <summary>
        /// Not readonly because it is assigned in Load rather than in the constructor; it stays
        /// null until Load runs. It holds the scan and configuration subscriptions and is disposed
        /// after a handled quick check-in or in Dispose.
        /// </summary>
        private CompositeDisposable _globalDisposables;

        #endregion

        #region Properties

        /// <summary>
        /// <inheritdoc cref="Dispatcher"/>
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        /// <summary>
        /// Route segment that ReactiveUI uses to identify this view model on the router.
        /// </summary>
        public string UrlPathSegment => "ActionChoiceView";

        public IScreen HostScreen { get; }

        [Reactive]
        public string StatusMessage { get; set; }
        
        [Reactive]
        public Plugin.Sdk.Wpf.Controls.StatusPanelState PanelState { get; set; }

        /// <summary>
        /// Card-length setting passed to the card validator on every scan. It starts from the
        /// configuration read in the constructor and is replaced on each configuration change that
        /// carries a non-empty value.
        /// </summary>
        [Reactive]
        public string RangeCountCharCardNumber { get; set; }
        

        /// <summary>
        /// Scans are only handled after this command has run, since Load creates the subscription
        /// that feeds OnScan.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        public ReactiveCommand<Unit, Unit> GuestCheckinCommand { get; }

        public ReactiveCommand<Unit, Unit> GuestRegistrationCommand { get; }

        public ReactiveCommand<Unit, Unit> IssueGuestCardCommand { get; }

        public ReactiveCommand<Unit, Unit> AnonymousPromoCodeCommand { get; }

        public ReactiveCommand<Unit, Unit> ToPayCommand { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// .ctor
        /// </summary>
        public ActionChoiceViewModel(
            ILogger logger,
            IViewService viewService,
            IOrderUserService orderUserService,
            IOrderPaymentService paymentService,
            IOrderCouponService couponService,
            ILoyaltySailPlayService loyaltySailPlayService,
            IOperationService operationService,
            ISailPlayUserService sailPlayUserService,
            IViewManager viewManager,
            IOrder order,
            Action<Exception> onError,
            IScreen screen,
            IValidateService validateService,
            IDialogNotifyService notifyService,
            IQuickCheckinService quickCheckinService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService)
        {
            // The panel starts with the default prompt, and OnScan overwrites it with the result
            // of each lookup.
            StatusMessage = DefaultStatusMessage;

            _logger = logger;
            _viewService = viewService;
            _orderUserService = orderUserService;
            _paymentService = paymentService;
            _couponService = couponService;
            _loyaltySailPlayService = loyaltySailPlayService;
            _operationService = operationService;
            _viewManager = viewManager;
            _sailPlayUserService = sailPlayUserService;
            _validateService = validateService;
            _order = order;
            _onError = onError;
            _configurationService = configurationService;
            _notifyService = notifyService;
            _quickCheckinService = quickCheckinService;
            HostScreen = screen;

            // CreateFromObservable calls each factory method on every execution, so every run
            // starts a fresh task.
            LoadCommand = ReactiveCommand.CreateFromObservable(LoadObservable);
            GuestCheckinCommand = ReactiveCommand.CreateFromObservable(GuestCheckinObservable);
            GuestRegistrationCommand = ReactiveCommand.CreateFromObservable(GuestRegistrationObservable);
            IssueGuestCardCommand = ReactiveCommand.CreateFromObservable(IssueGuestCardObservable);
            AnonymousPromoCodeCommand = ReactiveCommand.CreateFromObservable(AnonymousPromoCodeObservable);
            ToPayCommand = ReactiveCommand.CreateFromObservable(ToPayObservable);
            CloseCommand = ReactiveCommand.CreateFromObservable(CloseObservable);

            // The configuration is read once here; later values arrive only through the Changed
            // subscription made in Load.
            RangeCountCharCardNumber = configurationService.Get().RangeCountCharCardNumber;

            // Subscribing to ThrownExceptions keeps a failing command from reaching ReactiveUI's
            // default exception handler, which would rethrow; failures are only logged.
            _disposables = new CompositeDisposable
            {
                LoadCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                GuestCheckinCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                GuestRegistrationCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                IssueGuestCardCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                AnonymousPromoCodeCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                ToPayCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
                CloseCommand.ThrownExceptions.Subscribe(ex =>
                {
                    _logger.Error(ex, ex.Message);
                }),
            };
        }
        #endregion

        #region Methods

        /// <summary>
        /// Логика при загрузке окна
        /// </summary>
        private void Load()
        {
            try
            {
                // Empty scans are dropped before reaching OnScan. A configuration update with an
                // empty card-length value is ignored, so the previous value stays in use.
                _globalDisposables = new CompositeDisposable
                {
                    _notifyService.BarcodeScanned.Where(q => !string.IsNullOrEmpty(q))
                        .Subscribe(OnScan),
                    _configurationService.Changed.Where(q => !string.IsNullOrEmpty(q.RangeCountCharCardNumber))
                        .Subscribe(conf =>
                        {
                            RangeCountCharCardNumber = conf.RangeCountCharCardNumber;
                        })
                };
            }
            catch (Exception e)
            {
                // A failure while subscribing is logged rather than faulting LoadCommand.
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// StartNew runs Load as a task, and passing RxApp.MainThreadScheduler makes the command's
        /// completion notifications arrive on the UI scheduler.
        /// </summary>
        private IObservable<Unit> LoadObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(Load), RxApp.MainThreadScheduler);

        /// <summary>
        /// Логика при считывании скан-кода
        /// </summary>
        public void OnScan(string scanValue)
        {
            // The scan subscription outlives navigation to other screens, so a scan is ignored
            // unless this view model is the router's current one.
            if (!ReferenceEquals(HostScreen.Router.GetCurrentViewModel(), this))
            {
                return;
            }

            try
            {
                // Dispatcher is null when the host is not an AppRouterScreen, in which case the
                // conditional call skips the scan. Invoke blocks until the lambda finishes.
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        if (_quickCheckinService.TryHandleAndNavigate(scanValue,
                            _order,
                            _viewManager,
                            _operationService,
                            HostScreen))
                        {
                            // Once the quick check-in service has navigated away, the global
                            // subscriptions are dropped so this screen stops reacting to scans and
                            // configuration changes.
                            _globalDisposables?.Dispose();
                            return;
                        }

                        // A value recognised as a quick check-in code that was not handled above
                        // ends here without any user or promo-code lookup.
                        if (_validateService.QuickCheckin(scanValue))
                        {
                            return;
                        }

                        UserData userData = null;

                        // Card lookup is tried first, and only for values that pass card
                        // validation against the current length setting.
                        if (_validateService.Card(scanValue, RangeCountCharCardNumber))
                        {
                            _viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                            userData = _sailPlayUserService.GetUserData(scanValue);
                        }

                        // Phone lookup is a fallback: it runs when no card lookup was made or the
                        // card lookup returned an error status, and the value also passes phone
                        // validation.
                        if ((userData is null || userData.Status.Equals(ResponceStatus.Error)) && _validateService.Phone(scanValue))
                        {
                            _viewManager.ChangeProgressBarMessage(
                                "Получение информации о пользователе через номер телефона.");
                            userData = _sailPlayUserService.GetUserDataByPhone(scanValue);
                        }

                        // The promo-code check runs for every value that reaches this point, even
                        // one that resolves to a user below.
                        var promocodeStatus = _loyaltySailPlayService.CheckPromocode(scanValue, null);
                        
                        // A user with an Ok status is attached to the order and the screen moves
                        // to the loyalty view. The method then returns, so a value that matches
                        // both a guest and a valid promo code attaches only the guest. A
                        // navigation failure is logged and still returns.
                        if (userData != null)
                        {
                            if (userData.Status.Equals(ResponceStatus.Ok))
                            {
                                _orderUserService.AddUser(_order, userData, _operationService);
                                try
                                {
                                    _viewService.NavigateToLoyalty(
                                        HostScreen,
                                        _viewManager,
                                        _operationService,
                                        _order);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error(ex, ex.Message);
                                }
                                
                                return;
                            }
                        } 
                        
                        if (promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.Ok))
                        {
                            var coupon = _couponService.AddCoupon(_order, scanValue, _operationService);
                            // The code is already on the dispatcher thread here, and Invoke on the
                            // owning thread runs the lambda inline.
                            Dispatcher.Invoke(() =>
                            {
                                StatusMessage = $"Промокод {coupon} был добавлен.";
                                PanelState = Plugin.Sdk.Wpf.Controls.StatusPanelState.Success;
                            });
                            // StatusMessage is read after the inline Invoke above has set it, so
                            // the order receives the same text as the panel.
                            _operationService.AddWarningMessage(StatusMessage);
                        }
                        else if (promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.NotFound))
                        {
                            StatusMessage = $"Промокод {scanValue} не был найден.";
                            PanelState = Plugin.Sdk.Wpf.Controls.StatusPanelState.Error;
                        }
                        else if (promocodeStatus.Equals(LoyaltySailPlayService.PromocodeStatus.NotAvailable))
                        {
                            StatusMessage = $"Промокод {scanValue} не доступен.";
                            PanelState = Plugin.Sdk.Wpf.Controls.StatusPanelState.Error;
                        }
                        else
                        {
                            // Reached for any other promo status. For example, a card-formatted
                            // value whose lookup returned an error and that is not a valid promo
                            // code shows the not-found message and also records it as an order
                            // error.
                            PanelState = Plugin.Sdk.Wpf.Controls.StatusPanelState.Error;
                            StatusMessage = string.Format(ErrorStatusMessage, scanValue);
                            _operationService.AddErrorMessage(StatusMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                    }
                    finally
                    {
                        // Runs whether the lookup succeeded, returned early or threw, so the
                        // progress message always goes back to the neutral waiting text.
                        _viewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Navigation has to run on the dispatcher thread. If the host is not an AppRouterScreen,
        /// Dispatcher is null here and the resulting exception is logged.
        /// </summary>
        public void GuestCheckin()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToGuestCheckin(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Same task and scheduler wrapping as LoadObservable, applied to GuestCheckin.
        /// </summary>
        private IObservable<Unit> GuestCheckinObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(GuestCheckin), RxApp.MainThreadScheduler);

        /// <summary>
        /// Opens the registration dialog on the dispatcher, with the same error handling as
        /// GuestCheckin.
        /// </summary>
        public void GuestRegistration()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToRegistrationDialog(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> GuestRegistrationObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(GuestRegistration), RxApp.MainThreadScheduler);

        /// <summary>
        /// Opens the new-card dialog on the dispatcher, with the same error handling as
        /// GuestCheckin.
        /// </summary>
        public void IssueGuestCard()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToNewCardDialog(HostScreen, _viewManager, _operationService, _order, _onError);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> IssueGuestCardObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(IssueGuestCard), RxApp.MainThreadScheduler);

        /// <summary>
        /// Opens the anonymous promo-code screen. Unlike the other navigation actions, it does not
        /// pass the error callback.
        /// </summary>
        public void AnonymousPromoCode()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    _viewService.NavigateToAnonymousPromocode(HostScreen, _viewManager, _operationService,
                        _order);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> AnonymousPromoCodeObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(AnonymousPromoCode), RxApp.MainThreadScheduler);

        /// <summary>
        /// Closes the window without calling _onError, so the caller is not told the action was
        /// cancelled.
        /// </summary>
        public void ToPay()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        if (!(HostScreen is AppRouterScreen screen))
                        {
                            return;
                        }

                        screen.View.Close();
                    }
                    finally
                    {
                        // Disposing in finally removes the command error logging even if closing
                        // the window throws; later command failures are no longer logged by this
                        // class.
                        _disposables.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> ToPayObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(ToPay), RxApp.MainThreadScheduler);

        public void Close()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // The caller is told about the cancellation before the window closes, so
                        // it is notified even if the host is not an AppRouterScreen.
                        _onError(new OperationCanceledException());
                        if (!(HostScreen is AppRouterScreen screen))
                        {
                            return;
                        }

                        screen.View.Close();
                    }
                    finally
                    {
                        _disposables?.Dispose();
                    }
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private IObservable<Unit> CloseObservable() => 
            Observable.StartAsync(() => Task.Factory.StartNew(Close), RxApp.MainThreadScheduler);

        /// <summary>
        /// CompositeDisposable ignores repeated Dispose calls, so disposing again after ToPay or
        /// Close is harmless. The global set may still be null if Load never ran.
        /// </summary>
        public void Dispose()
        {
            _disposables?.Dispose();
            _globalDisposables?.Dispose();
        }

        #endregion
    }
}
