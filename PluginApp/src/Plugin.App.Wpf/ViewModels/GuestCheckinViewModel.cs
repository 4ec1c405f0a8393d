/*
 * Lets a cashier attach a guest to an order by phone or card number, either typed or scanned, on a
 * WPF screen. The constructor reads the card-length setting, ties command availability to the
 * Phone and Card values, and runs LoadCommand at once. Load subscribes to command errors, scanner
 * events and phone edits, then pre-fills the fields from the user already on the order. Continue
 * looks the guest up by phone first and then by card, adds the result to the order and navigates
 * to the loyalty screen. Load, Continue and NavigateBack each run on a worker task and change
 * properties through the view's dispatcher.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Threading;
using Status = Clients.SailPlay.Enums.ResponceStatus;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Extensions;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using SailPlayUserData = Clients.SailPlay.Models.UserData;
using System.Threading.Tasks;
using Plugin.Sdk.Wpf.Controls;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Вьюмодель для окна чекина гостя.
    /// </summary>
    public class GuestCheckinViewModel : ReactiveObject,
        IRoutableViewModel
    {
        /// <summary>
        /// Format template for the warning shown when a non-empty card number fails validation; {0}
        /// receives RangeCountCharCardNumber. For example, a value of "16" gives "Номер карты
        /// должен содержать 16 символов".
        /// </summary>
        private const string CardNumberNotValidMessage = "Номер карты должен содержать {0} символов";

        /// <summary>
        /// Prompt restored whenever the status panel goes back to hidden: at construction, after a
        /// valid card, and after a valid order phone in Load.
        /// </summary>
        private const string DefaultStatusMessage =
            "Чтобы зачекинить гостя, введите номер телефона или номер карты.";

        private readonly ILogger _logger;
        private readonly IDialogNotifyService _notifyService;
        private readonly IDialogService _dialogService;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IOrder _order;
        private readonly Action<Exception> _onError;
        /// <summary>
        /// Holds the subscriptions made in Load and is replaced on each Load. It is disposed on
        /// back navigation, after a successful Continue, or after a handled quick check-in, so a
        /// screen that has been left stops reacting to scans and phone edits.
        /// </summary>
        private CompositeDisposable _disposables;
        /// <summary>
        /// Token passed only to the first LoadCommand run, which the constructor starts.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource;
        private readonly IValidateService _validateService;
        private readonly IQuickCheckinService _quickCheckinService;

        public GuestCheckinViewModel(
            RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            ILogger logger,
            IDialogNotifyService notifyService,
            IDialogService dialogService,
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            Action<Exception> onError,
            IScreen screen,
            IValidateService validateService,
            IQuickCheckinService quickCheckinService)
        {
            StatusMessage = DefaultStatusMessage;

            IsAcceptManualCheckIn = true;

            _logger = logger;
            _notifyService = notifyService;
            _dialogService = dialogService;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _validateService = validateService;
            _quickCheckinService = quickCheckinService;
            ViewManager = viewManager;
            _order = order;
            _onError = onError;
            HostScreen = screen;

            _tokenSource = new CancellationTokenSource();

            // Reads the card-length setting once, then follows later non-null configuration
            // changes, so CardValidate always checks against the latest value.
            RangeCountCharCardNumber = configurationService.Load().RangeCountCharCardNumber;
            configurationService.Changed
                .Where(q => q != null)
                .Subscribe(conf => RangeCountCharCardNumber = conf.RangeCountCharCardNumber);

            // Re-evaluates CanContinue whenever Phone or Card changes. CanContinue calls
            // CardValidate, so this also keeps the card warning panel current while the user
            // types.
            CanContinueObservable = this.WhenAnyValue(
                    x => x.Phone,
                    x => x.Card,
                    this.CanContinue);
            // Back is enabled only while the router's navigation stack has at least one entry.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);
            LoadCommand = ReactiveCommand.CreateFromObservable(this.LoadObservable);
            ContinueCommand = ReactiveCommand.CreateFromObservable(this.ContinueObservable, this.CanContinueObservable);
            BackCommand = ReactiveCommand.CreateFromObservable(this.NavigateBackObservable, this.CanBackObservable);

            // Starts loading as soon as the view model is built, without waiting for the view to
            // request it.
            LoadCommand
                .Execute()
                .RunAsync(_tokenSource.Token);
        }

        [Reactive]
        public string Phone { get; set; }

        [Reactive]
        public string Card { get; set; }

        [Reactive]
        public string RangeCountCharCardNumber { get; set; }

        [Reactive]
        public string StatusMessage { get; set; }

        [Reactive]
        public bool IsAcceptManualCheckIn { get; set; }

        [Reactive]
        public StatusPanelState PanelState { get; set; }

        /// <summary>
        /// Null when HostScreen is not an AppRouterScreen. In that case every Dispatcher?.Invoke
        /// below does nothing, so no properties change, no navigation happens and nothing is
        /// disposed.
        /// </summary>
        private Dispatcher Dispatcher => (HostScreen as AppRouterScreen)?.View.Dispatcher;

        public string UrlPathSegment => "GuestCheckinView";

        public IScreen HostScreen { get; }

        public IViewManager ViewManager { get; }

        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        public ReactiveCommand<Unit, Unit> BackCommand { get; }

        public IObservable<bool> CanContinueObservable { get; }

        public IObservable<bool> CanBackObservable { get; }

        /// <summary>
        /// Runs on a worker task, and Invoke blocks until the UI thread has finished the work.
        /// Subscriptions are disposed before navigating, so scanner and phone handlers stop acting
        /// on this screen. Errors are logged and not rethrown, so BackCommand completes normally.
        /// </summary>
        public void NavigateBack()
        {
            try
            {
                Dispatcher?.Invoke(
                    () =>
                    {
                        _disposables?.Dispose();
                        HostScreen.Router.NavigateBack.Execute().Subscribe();
                    });
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Wraps NavigateBack in a thread-pool task; RxApp.MainThreadScheduler is where the command
        /// observes completion.
        /// </summary>
        private IObservable<Unit> NavigateBackObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(NavigateBack),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Builds a fresh subscription set, then pre-fills the fields from the order on the UI
        /// thread. Any failure is logged, and the progress message is reset in every case.
        /// </summary>
        public void Load()
        {
            try
            {
                // The ThrownExceptions subscriptions log command failures; without them ReactiveUI
                // hands those errors to RxApp.DefaultExceptionHandler.
                _disposables = new CompositeDisposable
                {
                    ContinueCommand.ThrownExceptions.Subscribe(
                        ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),

                    BackCommand.ThrownExceptions.Subscribe(
                        ex =>
                        {
                            _logger.Error(ex, ex.Message);
                        }),

                    _notifyService.BarcodeScanned
                        .Subscribe(this.OnBarcodeScanned),

                    this.WhenAnyValue(vm => vm.Phone)
                        .Subscribe(this.OnPhoneChange),
                };

                ViewManager.SafeChangeProgressBarMessage("Получение информации о добавленном в заказ пользователе.", _disposables, _logger);
                // Reads the phone and card of the user already on the order on the worker thread,
                // before switching to the dispatcher.
                var phone = _orderUserService.GetUserPhone(_order);
                var card = _orderUserService.GetUserCard(_order);

                // The card takes precedence. A valid card fills Card and clears Phone. Otherwise a
                // valid phone fills Phone and clears Card, and the panel is reset because
                // CardValidate may just have shown a card warning. For example, an order card
                // "123" that is too short shows the warning, then a valid order phone hides it
                // again. If neither is valid, both fields are cleared. Clearing Phone triggers
                // OnPhoneChange, which refills the country code.
                Dispatcher?.Invoke(() =>
                {
                    // костыль. для работнгия телефона из заказа. если карта не валидна
                    if (IsAcceptManualCheckIn)
                    {
                        if (CardValidate(card))
                        {
                            Card = card;
                            Phone = string.Empty;
                        }
                        else
                        {
                            if(_validateService.Phone(phone))
                            {
                                Phone = phone;
                                Card = string.Empty;
                                PanelState = StatusPanelState.Hidden;
                                StatusMessage = DefaultStatusMessage;
                            }
                            else
                            {
                                Phone = string.Empty;
                                Card = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        PanelState = StatusPanelState.Error;
                        StatusMessage = "Ручной ввод данных клиента не доступен, для добавления гостя к заказу необходимо воспользоваться сканером";
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                ViewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
            }
        }

        private IObservable<Unit> LoadObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(Load),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// The phone takes precedence: if both fields are valid, only the phone lookup runs. If
        /// neither is valid, two error messages are added, the input prompt and the lookup failure,
        /// and the method returns. A reply whose status is not Ok counts as a failure. On success
        /// the user is added to the order before navigating away.
        /// </summary>
        public void Continue()
        {
            try
            {
                SailPlayUserData sailPlayUserData = null;

                if (_validateService.Phone(Phone))
                {
                    ViewManager.SafeChangeProgressBarMessage("Получение информации о пользователе через номер телефона.", _disposables, _logger);
                    sailPlayUserData = _sailPlayUserService.GetUserDataByPhone(Phone);
                }
                else if (CardValidate(Card))
                {
                    ViewManager.SafeChangeProgressBarMessage("Получение информации о пользователе через номер карты.", _disposables, _logger);
                    sailPlayUserData = _sailPlayUserService.GetUserData(Card);
                }
                else
                {
                    _operationService.AddErrorMessage("Для продолжени необходимо ввести номер телефона или карты.");
                }

                if (sailPlayUserData is null || sailPlayUserData.Status != Status.Ok)
                {
                    _operationService.AddErrorMessage($"Неудалось получить информацию о госте.");
                    return;
                }

                _orderUserService.AddUser(_order, sailPlayUserData, _operationService);

                // Navigation happens on the UI thread. The finally block drops the subscriptions
                // even if navigation throws; that exception then reaches the outer catch and is
                // logged.
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        _viewService.NavigateToLoyalty(
                            HostScreen,
                            ViewManager,
                            _operationService,
                            _order);
                    }
                    finally
                    {
                        _disposables?.Dispose();
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            finally
            {
                // Also runs after the early return for a failed lookup, so the progress message is
                // always reset.
                ViewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
            }
        }

        private IObservable<Unit> ContinueObservable()
        {
            return Observable.StartAsync(
                () => Task.Factory.StartNew(Continue),
                RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// CardValidate is evaluated even when the phone is valid, so the card warning panel is
        /// updated on every change.
        /// </summary>
        private bool CanContinue(string phone, string card)
        {
            var phoneIsValid = _validateService.Phone(phone);
            var cardIsvalid = CardValidate(card);
            return (phoneIsValid || cardIsvalid);
        }

        /// <summary>
        /// Returns the validation result and, as a side effect, updates the status panel
        /// synchronously before returning. A non-empty invalid number shows a warning with the
        /// required length. A valid number hides the panel and restores the prompt. An empty
        /// invalid value leaves the panel unchanged.
        /// </summary>
        private bool CardValidate(string cardNumber)
        {
            var isValid = _validateService.Card(cardNumber, RangeCountCharCardNumber);

            Dispatcher?.Invoke(() =>
            {
                if (!string.IsNullOrWhiteSpace(cardNumber) && !isValid)
                {
                    PanelState = StatusPanelState.Warning;
                    StatusMessage = string.Format(
                        CardNumberNotValidMessage,
                        RangeCountCharCardNumber);
                }
                else if (isValid)
                {
                    PanelState = StatusPanelState.Hidden;
                    StatusMessage = DefaultStatusMessage;
                }
            });

            return isValid;
        }

        /// <summary>
        /// A blank Phone or a lone "+" is replaced with the current culture's phone code. The
        /// assignment goes through the dispatcher because this handler runs on whatever thread
        /// changed Phone.
        /// </summary>
        private void OnPhoneChange(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || value == "+")
            {
                Dispatcher?.Invoke(
                    () =>
                    {
                        Phone = PhoneHelper.GetPhoneCode(System.Globalization.CultureInfo.CurrentCulture);
                    });
            }
        }

        /// <summary>
        /// Scans are ignored unless this view model is the router's current one. Otherwise a scan
        /// is tried in order: as a quick check-in handled by the service, as a code that only looks
        /// like a quick check-in (dropped silently), as a phone, and as a card. A value that
        /// matches none of these adds an error. A matched phone or card then starts Continue
        /// without waiting for it.
        /// </summary>
        private void OnBarcodeScanned(string value)
        {
            if (HostScreen.Router.GetCurrentViewModel() != this)
            {
                return;
            }

            Dispatcher?.Invoke(
                () =>
                {
                    // Serializes scan handling on this instance.
                    lock (this)
                    {
                        try
                        {
                            // 1. если это быстрый чек ин
                            if (_quickCheckinService.TryHandleAndNavigate(value, _order, ViewManager, _operationService,
                                HostScreen))
                            {
                                // The quick check-in service has already navigated, so the
                                // subscriptions here are dropped to stop further scans reaching
                                // this screen.
                                _disposables?.Dispose();
                                return;
                            }

                            if (_validateService.QuickCheckin(value))
                            {
                                return;
                            }

                            // 3. если это телефон
                            // 4. если это карта
                            if (_validateService.Phone(value))
                            {
                                // The other field is cleared so that Continue, which checks the
                                // phone first, cannot pick up a stale value. Clearing Phone in the
                                // card branch also triggers OnPhoneChange.
                                Card = string.Empty;
                                Phone = value;
                            }
                            else if (CardValidate(value))
                            {
                                Phone = string.Empty;
                                Card = value;
                            }
                            else
                            {
                                _operationService.AddErrorMessage($"Значение '{value}' не было определено как телефон или карта.");
                                return;
                            }

                            // 5. если есть карта или телефон - отправляем запрос
                            if (CanContinue(Phone, Card))
                            {
                                // Starts the command without waiting for it and with no
                                // cancellation; any failures reach the ThrownExceptions logging
                                // set up in Load.
                                ContinueCommand.Execute().RunAsync(CancellationToken.None);
                            }
                        }
                        catch (System.Runtime.Remoting.RemotingException)
                        {
                            // do nothing
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, ex.Message);
                        }
                    }
                });
        }
    }
}
