/*
 * Edits the SailPlay plugin settings. On construction it starts LoadConfigCommand, which reads a
 * SailPlayPluginConfig through the remote configuration service and copies the first account and
 * the flag fields into bindable properties. The view edits those properties. SaveConfigCommand
 * hands SaveConfig to a task that validates the card-number range and checks admin permission
 * through ViewManager, then builds a fresh config from the properties and saves it. Window closing
 * and some dialogs go through the view's Dispatcher, which is reached by casting HostScreen to
 * AppRouterScreen, so the screen passed in must be that type.
 */
using Newtonsoft.Json;
using Plugin.App.Models;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI.Fody.Helpers;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Resto.Front.Api.UI;
using System.Windows.Threading;
using Plugin.App.Wpf.Validators;
using System.Threading;
using System.Threading.Tasks;
using Clients.SailPlay.Models;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Настройки плагина
    /// </summary>
    public class SailPlayConfiguratorViewModel : ReactiveObject, IRoutableViewModel, IEnableLogger
    {
        /// <summary>
        /// Keeps the ThrownExceptions subscriptions of both commands together.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;

        private readonly RemoteConfigurationService<SailPlayPluginConfig> _configurationService;

        /// <summary>
        /// Last config read by LoadConfig; SaveConfig does not read it back but builds a new config
        /// from the properties.
        /// </summary>
        private SailPlayPluginConfig _config;

        /// <summary>
        /// Its token is passed to the initial load started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Конструктор класса <see cref="SailPlayConfiguratorViewModel"/>.
        /// </summary>
        public SailPlayConfiguratorViewModel(
            ILogger logger,
            IDialogService dialogService,
            RemoteConfigurationService<SailPlayPluginConfig> configurationService,
            IViewManager viewManager,
            IScreen screen)
        {
            HostScreen = screen;
            _configurationService = configurationService;
            ViewManager = viewManager;

            _logger = logger;
            _dialogService = dialogService;

            LoadConfigCommand = ReactiveCommand.CreateFromObservable(LoadConfig);
            SaveConfigCommand = ReactiveCommand.CreateFromObservable(SaveConfigObservable);

            // Subscribing to ThrownExceptions sends failures of loading and saving to the logger
            // instead of to ReactiveUI's default exception handler.
            _disposables = new CompositeDisposable
            {
                LoadConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
                SaveConfigCommand.ThrownExceptions.Subscribe(ex => _logger.Error(ex, ex.Message)),
            };

            // Loading starts as soon as the view model is created, so the fields fill in after
            // construction; RunAsync subscribes to the command's result with the token.
            LoadConfigCommand.Execute().RunAsync(_tokenSource.Token);
        }

        #region Account

        /// <summary>
        /// Сервер первой учетной записи
        /// </summary>
        [Reactive]
        public string Server { get;set; }

        /// <summary>
        /// Пин код первой учетной записи
        /// </summary>
        [Reactive]
        public string PinCode { get; set; }

        /// <summary>
        /// Id ресторана в SailPlay
        /// </summary>
        [Reactive]
        public string StoreDepartmentId { get; set; }

        /// <summary>
        /// Ключ ресторана в SailPlay
        /// </summary>
        [Reactive]
        public string StoreDepartmentKey { get; set; }
        #endregion

        #region Settings

        /// <summary>
        /// Copied from and saved back to the config field of the same name, as are the other flags
        /// below.
        /// </summary>
        [Reactive]
        public bool IsBonusesUse { get; set; }

        [Reactive]
        public bool PrintAdditionalInformation { get; set; }

        [Reactive]
        public bool AutoShowLoyalty { get; set; }

        /// <summary>
        /// Диапозон символов карты
        /// </summary>
        [Reactive]
        public string RangeCountCharCardNumber { get; set; }

        /// <summary>
        /// Комментарии через запятую, которые будут написаны в заказе SailPlay
        /// </summary>
        [Reactive]
        public string TagsList { get; set; }

        [Reactive]
        public bool DarkMode { get;set; }
        #endregion

        /// <summary>
        /// Resolves the view's WPF Dispatcher through HostScreen, which must be an AppRouterScreen
        /// for this to work.
        /// </summary>
        public Dispatcher Dispatcher =>
           (HostScreen as AppRouterScreen).View.Dispatcher;


        /// <summary>
        /// Код страницы
        /// </summary>
        public string UrlPathSegment => $"SailPlayConfiguratorView";

        /// <summary>
        /// Навигация по приложению.
        /// </summary>
        public IScreen HostScreen { get; }

        /// <summary>
        /// Страница отображаемая на экране.
        /// </summary>
        public IViewManager ViewManager { get; }

        /// <summary>
        /// Кнопка загружает настройки плагина
        /// </summary>
        public ReactiveCommand<Unit, Unit> LoadConfigCommand { get; }

        /// <summary>
        /// Кнопка сохраняет настройки плагина
        /// </summary>
        public ReactiveCommand<Unit, Unit> SaveConfigCommand { get; }

        /// <summary>
        /// Кнопка закрывает окно настроек SailPlay.
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseCommand =>
            ReactiveCommand.Create((HostScreen as AppRouterScreen).View.Close);

        /// <summary>
        /// Загружает настройки
        /// </summary>
        public IObservable<Unit> LoadConfig() => Observable.Start(() =>
        {
            // Observable.Start runs this body on RxApp.MainThreadScheduler, so the load call and
            // the property updates below happen on the UI thread.
            _config = _configurationService.Load();

            // Only the first account is shown; the second account in the config is not loaded into
            // the view.
            Server = _config.FirstSailPlayAccount.Server;
            PinCode = _config.FirstSailPlayAccount.PinCode;
            StoreDepartmentId = _config.FirstSailPlayAccount.StoreDepartmentId;
            StoreDepartmentKey = _config.FirstSailPlayAccount.StoreDepartmentKey;

            // A null tag list becomes an empty field, and a list of vip and promo becomes
            // "vip,promo", the form that SaveConfig splits again.
            TagsList = string.Join(",", _config.TagList ?? Enumerable.Empty<string>());

            RangeCountCharCardNumber = _config.RangeCountCharCardNumber;
            IsBonusesUse = _config.IsBonusesUse;
            PrintAdditionalInformation = _config.PrintAdditionalInformation;
            AutoShowLoyalty = _config.AutoShowLoyalty;
            DarkMode = _config.DarkMode;
        }, RxApp.MainThreadScheduler);

        /// <summary>
        /// Сохраняет настройки SailPlay
        /// </summary>
        public void SaveConfig()
        {
            try
            {
                // The pattern passed to the validator accepts digits alone, such as 16, or two
                // runs of digits joined by one dash, such as 12-19; letters or a second dash, as
                // in 12-19-20, do not match.
                var rangeValidator = new RangeCountCharValidator("^[\\d]*$|^[\\d]*-[\\d]*$");
                var rangeValidation = rangeValidator.Validate(RangeCountCharCardNumber);

                // An invalid range shows an error naming the entered value and saves nothing, and
                // the window stays open.
                if (rangeValidation.IsValid)
                {
                    // Saving also needs admin rights as reported by ViewManager. Without them,
                    // only a notification asking for an administrator PIN is shown, through the
                    // view's Dispatcher.
                    if (ViewManager.CheckAdminPermission())
                    {
                        try
                        {
                            // The new config is built entirely from the current properties, and
                            // the second account is written as an empty SailPlayConfig whatever
                            // was loaded. TagsList is split on commas with empty entries dropped,
                            // so "vip,,promo" gives vip and promo. Spaces are kept, so "vip,
                            // promo" gives " promo" with a leading space. Null text gives an empty
                            // list.
                            _configurationService.Save(new SailPlayPluginConfig
                            {
                                FirstSailPlayAccount = new SailPlayConfig
                                {
                                    Server = Server,
                                    PinCode = PinCode,
                                    StoreDepartmentId = StoreDepartmentId,
                                    StoreDepartmentKey = StoreDepartmentKey,
                                },
                                SecondSailPlayAccount = new SailPlayConfig(),
                                TagList = TagsList?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)?.ToList() ?? Enumerable.Empty<string>().ToList(),
                                RangeCountCharCardNumber = RangeCountCharCardNumber,
                                IsBonusesUse = IsBonusesUse,
                                PrintAdditionalInformation = PrintAdditionalInformation,
                                AutoShowLoyalty = AutoShowLoyalty,
                                DarkMode = DarkMode,
                            });
                            // The success notice appears and the window closes only after Save
                            // returns without an exception.
                            _dialogService.ShowNotification("Настройка завершена успешно".ToUpper(), "Теперь вы можете использовать возможности системы лояльности SailPlay на iiko", "хорошо".ToUpper());

                            // SaveConfig is started through Task.Factory.StartNew, so it may run
                            // off the UI thread; Dispatcher.Invoke runs the close on the view's
                            // thread.
                            Dispatcher.Invoke(() =>
                            {
                                (HostScreen as AppRouterScreen).View.Close();
                            });

                        }
                        catch (Exception e)
                        {
                            // A failed save is logged and reported with the exception message, and
                            // the window stays open for another attempt.
                            _logger.Error(e, e.Message);
                            _dialogService.ShowNotification("Ошибка", $"Не удалось сохранить настройки: {e.Message}", "Назад");
                        }
                    }
                    else
                    {
                        Dispatcher.Invoke(() =>
                        {
                            _dialogService.ShowNotification("Ошибка", "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.", "Назад");
                        });
                    }
                }
                else
                {
                    _dialogService.ShowNotification("Ошибка", $"Не корректно указана настройка количества символов для номера карты {RangeCountCharCardNumber}, допустимы только цифры, диапозон указываеться через '-'", "Назад");
                }
            }
            catch (Exception e)
            {
                // Exceptions outside the inner save block, such as from the validator or the
                // permission check, are only logged, with no dialog.
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Сохраняет настройки SailPlay
        /// </summary>
        public IObservable<Unit> SaveConfigObservable() => Observable.StartAsync(() => Task.Factory.StartNew(SaveConfig), RxApp.MainThreadScheduler);
    }
}
