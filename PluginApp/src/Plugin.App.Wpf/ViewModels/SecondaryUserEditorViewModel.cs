/*
 * Collects a guest's name, gender and birth date, sends them to SailPlay for the phone number
 * attached to the current order, then moves on to the loyalty view. SaveCommand and NotSaveCommand
 * each wrap a method in a task. Save updates the user and navigates only when SailPlay answers Ok,
 * while NotSave navigates straight away. Navigation and the birth-date rewrite go through the
 * view's Dispatcher, reached by casting HostScreen to AppRouterScreen. A subscription on BirthDate
 * rewrites any entered date into yyyy-MM-dd form and clears text that does not parse.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Serilog;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Threading;
using Plugin.Sdk.Wpf.ViewModels;
using Splat;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Clients.SailPlay.Enums;
using System.Threading.Tasks;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Регистрация нового пользователя sailPlay.
    /// </summary>
    public class SecondaryUserEditorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        private readonly CompositeDisposable _disposables;
        private readonly ILogger _logger;
        private readonly IViewService _viewService;
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        /// <summary>
        /// The order whose guest phone Save uses, which is also passed on to the loyalty view.
        /// </summary>
        private readonly IOrder _order;

        /// <summary>
        /// Конструктор класса <see cref="SecondaryUserEditorViewModel"/>.
        /// </summary>
        public SecondaryUserEditorViewModel(
            ILogger logger,
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IViewManager viewManager,
            IOrder order,
            IScreen screen)
        {
            HostScreen = screen;
            ViewManager = viewManager;
            _logger = logger;
            _viewService = viewService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _order = order;

            // Gender defaults to male; Save maps IsMale to Gender.Male or Gender.Female.
            IsMale = true;

            SaveCommand = ReactiveCommand.CreateFromObservable(SaveObservable);
            NotSaveCommand = ReactiveCommand.CreateFromObservable(NotSaveObservable);

            // Command errors are logged rather than left to ReactiveUI's default handler. The
            // BirthDate subscription also receives the current value at once, and a null value
            // passes through without a write.
            _disposables = new CompositeDisposable
            {
                SaveCommand.ThrownExceptions.Subscribe(ex => 
                {
                    _logger.Error(ex, ex.Message);
                }),
                NotSaveCommand.ThrownExceptions.Subscribe(ex =>
                {
                     _logger.Error(ex, ex.Message);
                }),
                this.WhenAnyValue(vm => vm.BirthDate).Subscribe(OnBirthDateChange)
            };
        }

        [Reactive]
        public string FirstName { get; set; }

        [Reactive]
        public string LastName { get; set; }

        [Reactive]
        public string MiddleName { get; set; }

        [Reactive]
        public bool IsMale { get; set; }

        [Reactive]
        public string BirthDate { get; set; }

        public Dispatcher Dispatcher =>
          (HostScreen as AppRouterScreen).View.Dispatcher;

        /// <summary>
        /// Код страницы.
        /// </summary>
        public string UrlPathSegment => "GuestCheckinView";

        /// <summary>
        /// Навигация по приложению.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Страница отображаемая на экране.
        /// </summary>
        public IViewManager ViewManager { get; }

        /// <summary>
        /// Кнопка сохраняет данные гостя и переходит к окну лояльности.
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        /// <summary>
        /// Переходит к окну лояльности без заполнения полей
        /// </summary>
        public ReactiveCommand<Unit, Unit> NotSaveCommand { get; }

        /// <summary>
        /// Сохраняет данные гостя по номеру телефона из заказа
        /// </summary>
        public void Save()
        {
            try
            {
                var number = _orderUserService.GetUserPhone(_order);

                // Fields are sent as entered; BirthDate has already been normalised by
                // OnBirthDateChange, or is null when the text did not parse.
                var userData = _sailPlayUserService.UpdateUserDataByPhone(number, BirthDate, LastName, FirstName, MiddleName, IsMale ? Gender.Male : Gender.Female);

                // A null reply ends the save silently, and the guest stays on this view.
                if (userData == null)
                {
                    return;
                }

                // Any status other than Ok also leaves the view as it is, with no message.
                if (userData.Status == ResponceStatus.Ok)
                {
                    // Save runs through Task.Factory.StartNew from SaveObservable, so navigation
                    // is pushed onto the view's thread with Dispatcher.Invoke.
                    Dispatcher.Invoke(() =>
                    {
                        _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                    });
                }
            }
            catch (Exception e)
            {
                // Failures, including reading the phone from the order, are only logged; nothing
                // is shown on screen.
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Наблюдатель сохранения.
        /// </summary>
        public IObservable<Unit> SaveObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() => Save()), RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Переходит к окну лояльности без сохранения
        /// </summary>
        public void NotSave()
        {
            try
            {
                // Navigation happens without any call to SailPlay, so the entered fields are not
                // sent.
                Dispatcher.Invoke(() =>
                {
                   _viewService.NavigateToLoyalty(HostScreen, ViewManager, _operationService, _order);
                });
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Наблюдатель отмены.
        /// </summary>
        public IObservable<Unit> NotSaveObservable()
        {
            return Observable.StartAsync(() => Task.Factory.StartNew(() => NotSave()), RxApp.MainThreadScheduler);
        }

        private void OnBirthDateChange(string value)
        {
            var newValue = value;
            // DateTime.TryParse uses the current culture. Text such as 1990-03-05 10:30 becomes
            // 1990-03-05, while text that does not parse, such as abc, becomes null and clears the
            // field.
            if (DateTime.TryParse(value, out var result))
            {
                newValue = result.ToString("yyyy-MM-dd");
            }
            else
            {
                newValue = null;
            }
            // Writing BirthDate fires this handler again, but the normalised string parses back to
            // itself, so the second pass finds no change and the loop stops.
            if (newValue != value)
            {

                Dispatcher.Invoke(() =>
                {
                    BirthDate = newValue;
                });

            }
        }
    }

}
