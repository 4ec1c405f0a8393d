/*
 * Registers the primary guest of an order in the loyalty service. The operator enters a phone,
 * requests an SMS code, types it back, then either creates a guest or registers a card. Command
 * availability is derived from validators. Sending requires a valid phone. Creating a guest also
 * requires the card to be empty or valid and the entered pin to match the received code.
 * Registering a card requires a valid card. Each command runs its blocking work on a pool task,
 * and property and navigation changes are marshalled through Dispatcher.Invoke. On success the
 * guest is attached to the order and the secondary user editor opens. Any phone edit clears both
 * codes, so a new SMS is needed after editing the phone.
 */
#region using

using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Threading;

using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;

using Plugin.App.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Validators;
using Plugin.Sdk.Wpf.ViewModels;

using ReactiveUI;
using ReactiveUI.Fody.Helpers;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

using RestSharp;

using Serilog;

using Unit = System.Reactive.Unit;

#endregion

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Основной владелец.
    /// </summary>
    public class PrimaryUserEditorViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <inheritdoc />
        public PrimaryUserEditorViewModel(
            IScreen screen,
            ILogger logger,
            IViewManager viewManager,
            IViewService viewService,
            IOperationService operationService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            ISenderClient senderClient,
            IOrder order
        )
        {
            HostScreen = screen;
            _disposables = new CompositeDisposable();
            _logger = logger;
            _viewService = viewService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _senderClient = senderClient;
            _order = order;
            ViewManager = viewManager;

            // Recomputed on every Phone change.
            CanSendSmsCodeObservable = this.WhenAnyValue(x => x.Phone, CanSendSmsCode);
            // Recomputed when any of the four inputs changes, so a typed pin enables the command
            // as soon as it matches.
            CanCreateGuestObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, x => x.PinCode, x => x.ReceivedPinCode, CanCreateGuest);
            CanCreateNewCardObservable = this.WhenAnyValue(x => x.Phone, x => x.Card, x => x.PinCode, x => x.ReceivedPinCode, CanCreateNewCard);
            // Back is enabled only while the router has a page to return to.
            CanBackObservable = this
                .WhenAnyValue(x => x.HostScreen.Router.NavigationStack.Count)
                .Select(count => count > 0);

            SendSmsCodeCommand = ReactiveCommand
                .CreateFromObservable(SendSmsCodeObservable, CanSendSmsCodeObservable)
                .DisposeWith(_disposables);

            CreateGuestCommand = ReactiveCommand
                .CreateFromObservable(CreateGuestObservable, CanCreateGuestObservable)
                .DisposeWith(_disposables);

            CreateNewCardCommand = ReactiveCommand
                .CreateFromObservable(CreateNewCardObservable, CanCreateNewCardObservable)
                .DisposeWith(_disposables);

            // Navigation runs inside a task, and the command emits no view model because the
            // result is replaced by an empty sequence.
            BackCommand = ReactiveCommand.CreateFromObservable(
                    () => Observable
                        .StartAsync(() => Task.Factory.StartNew(() => HostScreen.Router.NavigateBack.Execute().Subscribe()))
                        .SelectMany(_ => Observable.Empty<IRoutableViewModel>()), CanBackObservable)
                .DisposeWith(_disposables);

            // WhenAnyValue emits the current value at once. Phone is still null here, so
            // OnPhoneChange runs immediately and seeds the phone prefix.
            this.WhenAnyValue(vm => vm.Phone).Subscribe(OnPhoneChange);
        }

        #region Private Fields

        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;

        private readonly IViewService _viewService;

        private readonly IOperationService _operationService;

        private readonly ISailPlayUserService _sailPlayUserService;

        private readonly IOrderUserService _orderUserService;

        private readonly ISenderClient _senderClient;

        private readonly IOrder _order;

        #endregion

        #region Properties

        /// <summary>
        /// Телефонный номер.
        /// </summary>
        [Reactive]
        public string Phone { get; set; }

        /// <summary>
        /// Код полученный в смс сообщении.
        /// </summary>
        [Reactive]
        public string ReceivedPinCode { get; set; }

        /// <summary>
        /// Код введенный пользователем.
        /// </summary>
        [Reactive]
        public string PinCode { get; set; }

        /// <summary>
        /// Номер карты.
        /// </summary>
        [Reactive]
        public string Card { get; set; }

        /// <summary>
        /// Режим окна.
        /// </summary>
        [Reactive]
        public PrimaryUserEditorMode EditorMode { get; set; }

        #endregion

        #region Interface Impelements

        /// <summary>
        /// Отображение диалога в выполнении фоновой задачи.
        /// </summary>
        public Dispatcher Dispatcher => (HostScreen as AppRouterScreen).View.Dispatcher;

        /// <summary>
        /// Путь к вормату.
        /// </summary>
        public string UrlPathSegment => "GuestCheckinView";

        /// <summary>
        /// Маршрутизатор навигации.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Отображение прогресса.
        /// </summary>
        public IViewManager ViewManager { get; }

        #endregion

        #region Commands

        /// <summary>
        /// Комманда отправки кода подтверждения.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SendSmsCodeCommand { get; }

        /// <summary>
        /// Создание нового гостя в системе SailPlay.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CreateGuestCommand { get; }

        /// <summary>
        /// Создание новой карты физическое лицо.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CreateNewCardCommand { get; }

        /// <summary>
        /// Команда возврата назад.
        /// </summary>
        public ReactiveCommand<Unit, IRoutableViewModel> BackCommand { get; }

        #endregion

        #region Observable

        /// <summary>
        /// Доступ к комманде управляющей доступностью команды отправки кода подтверждения.
        /// </summary>
        public IObservable<bool> CanSendSmsCodeObservable { get; }

        /// <summary>
        /// Доступ к комманде управляющей доступностью команды создания гостя.
        /// </summary>
        public IObservable<bool> CanCreateGuestObservable { get; }

        /// <summary>
        /// Доступ к комманде управляющей доступностью команды создания новой карты.
        /// </summary>
        public IObservable<bool> CanCreateNewCardObservable { get; }

        /// <summary>
        /// Доступ к комманде управляющей доступностью команды возврата назад.
        /// </summary>
        public IObservable<bool> CanBackObservable { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Отправить код в смс.
        /// </summary>
        public void SendSmsCode()
        {
            try
            {
                // Synchronous call on the pool thread started by SendSmsCodeObservable.
                var response = _senderClient.SendSmsCode(Phone);
                // An unsuccessful request ends silently and leaves ReceivedPinCode unchanged.
                if (!response.IsSuccessful)
                {
                    return;
                }

                var data = response.Data;
                if (data is null)
                {
                    return;
                }

                // Only an Ok status stores the code, so other statuses keep the create commands
                // disabled.
                if (data.Status == ResponceStatus.Ok)
                {
                    // The property is set on the UI thread because this method runs on a pool
                    // thread.
                    Dispatcher.Invoke(() =>
                    {
                        // CanContinue compares this value with the operator's PinCode.
                        ReceivedPinCode = data.SmsCode;
                    });
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged here, so the command itself completes normally.
                _logger.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Отправить код в смс.
        /// </summary>
        public IObservable<Unit> SendSmsCodeObservable() =>
            Observable.StartAsync(() => Task.Factory.StartNew(SendSmsCode), RxApp.MainThreadScheduler);

        /// <summary>
        /// Создание нового гостя в системе SailPlay.
        /// </summary>
        public void CreateGuest()
        {
            try
            {
                // Progress text is updated step by step while the request is in flight.
                ViewManager.ChangeProgressBarMessage("Создание гостя в системе SailPlay.");
                var response = _sailPlayUserService.CreateGuest(Phone, Card);
                // A null result means no guest was created, and the screen stays in place.
                if (response is null)
                {
                    ViewManager.ChangeProgressBarMessage("Пользователь не был создан.");
                }
                else
                {
                    ViewManager.ChangeProgressBarMessage("Пользователь был создан.");
                    // The guest is attached to the order before the next screen opens, so that
                    // screen sees it.
                    _orderUserService.AddUser(_order, response, _operationService);
                    // Navigation touches UI objects, so it runs on the dispatcher thread.
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToSecondaryUserEditor(
                            HostScreen,
                            ViewManager,
                            _operationService,
                            _order
                        );
                    });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }
            finally
            {
                // Runs on success, failure and exception alike, and resets the progress text for
                // the next operation.
                ViewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
            }
        }

        /// <summary>
        /// Создание нового гостя в системе SailPlay.
        /// </summary>
        public IObservable<Unit> CreateGuestObservable() =>
            Observable.StartAsync(() => Task.Factory.StartNew(CreateGuest), RxApp.MainThreadScheduler);

        /// <summary>
        /// Создание новой карты физическое лицо.
        /// </summary>
        public void CreateNewCard()
        {
            try
            {
                // Follows the same flow as CreateGuest but calls the card-registration service.
                ViewManager.ChangeProgressBarMessage("Регистрация новой карты гостя.");
                var response = _sailPlayUserService.CreateNewCard(Phone, Card);
                if (response is null)
                {
                    // A null result leaves the screen in place with a failure message.
                    ViewManager.ChangeProgressBarMessage("Новая карта не была зарегестрирована.");
                }
                else
                {
                    ViewManager.ChangeProgressBarMessage("Новая карта была зарегестрирована.");
                    // The same attach-then-navigate order as in CreateGuest.
                    _orderUserService.AddUser(_order, response, _operationService);
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToSecondaryUserEditor(
                            HostScreen,
                            ViewManager,
                            _operationService,
                            _order
                        );
                    });
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }
            finally
            {
                // Resets the progress text whatever the outcome.
                ViewManager.SafeChangeProgressBarMessage("Подождите пожалуйста.", _disposables, _logger);
            }
        }

        /// <summary>
        /// Создание новой карты физическое лицо.
        /// </summary>
        public IObservable<Unit> CreateNewCardObservable() =>
            Observable.StartAsync(() => Task.Factory.StartNew(CreateNewCard), RxApp.MainThreadScheduler);

        #endregion

        #region CanExecute

        /// <summary>
        /// The card is optional here. For example, a valid phone, an empty card and a pin of 1234
        /// matching a received 1234 return true.
        /// </summary>
        internal bool CanCreateGuest(
            string phone,
            string card,
            string pinCode,
            string receivedPinCode
        )
        {
            // An invalid phone fails the check regardless of the other fields.
            var phoneResult = new Sdk.Wpf.Validators.PhoneValidator().Validate(phone);
            if (!phoneResult.IsValid)
            {
                return false;
            }

            // An empty or null card skips validation. A non-empty card must pass it.
            var cardResult = string.IsNullOrEmpty(card)
                ? true
                : new CardNumberValidator().Validate(card).IsValid;

            return cardResult && CanContinue(pinCode, receivedPinCode);
        }

        internal bool CanCreateNewCard(
            string phone,
            string card,
            string pinCode,
            string receivedPinCode
        )
        {
            var phoneResult = new Sdk.Wpf.Validators.PhoneValidator().Validate(phone);
            if (!phoneResult.IsValid)
            {
                return false;
            }

            // The card is mandatory here, so an empty card fails when the validator rejects it.
            var cardResult = new CardNumberValidator().Validate(card);
            if (!cardResult.IsValid)
            {
                return false;
            }

            return CanContinue(pinCode, receivedPinCode);
        }

        internal bool CanSendSmsCode(string phone)
        {
            // Only the phone is checked, because the code is requested before any card or pin is
            // entered.
            var phoneResult = new Sdk.Wpf.Validators.PhoneValidator().Validate(phone);
            if (phoneResult.IsValid)
            {
                return true;
            }

            return false;
        }

        internal bool CanContinue(string pinCode, string receivedPinCode)
        {
            // A blank pin is rejected, so two empty values never count as a match.
            if (string.IsNullOrWhiteSpace(pinCode))
            {
                return false;
            }

            // Plain string equality: "1234" matches only "1234", and a null received code never
            // matches a typed pin.
            return pinCode == receivedPinCode;
        }

        #endregion

        private void OnPhoneChange(string value)
        {
            // A blank phone is replaced with the culture's phone code. That assignment re-enters
            // this method with a non-blank value and takes the else branch.
            if (string.IsNullOrWhiteSpace(value))
            {
                Dispatcher.Invoke(() =>
                {
                    // Clearing both codes disables the create commands until a new SMS arrives.
                    PinCode = string.Empty;
                    ReceivedPinCode = string.Empty;
                    Phone = PhoneHelper.GetPhoneCode(CultureInfo.CurrentCulture);
                });
            }
            else
            {
                // Any edit to a non-blank phone discards the code, because it was sent to the
                // previous number.
                Dispatcher.Invoke(() =>
                {
                    PinCode = string.Empty;
                    ReceivedPinCode = string.Empty;
                });
            }
        }

        #region Exception Handlers

        private void OnSendSmsCodeException(Exception ex)
        {
            // Logs the exception with its message and nothing else.
            _logger.Error(ex, ex.Message);
        }

        private void OnCreateGuestException(Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }

        private void OnCreateNewCardException(Exception ex)
        {
            _logger.Error(ex, ex.Message);
        }

        #endregion
    }
}
