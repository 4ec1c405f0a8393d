/*
 * Listens for barcodes scanned while an order is being edited and turns each scan into a SailPlay
 * guest check-in on that order. The constructor subscribes OnBarcodeScanned to the notification
 * stream and keeps the subscription so Dispose can end it. On a scan, a value QuickCheckin rejects
 * is tested as a phone number first and then as a card number, the matching SailPlay lookup runs,
 * and a found user is attached to the order before the order's check-in flag is set. Failures go
 * to the operation service as error messages or to the logger, and the handler returns false.
 */
using Autofac;
using Clients.SailPlay.Enums;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Validators;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Reactive.Disposables;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработчик Штрих-кодов
    /// </summary>
    [Precreation]
    public sealed class BarcodeScanHandler : IEventsHandler
    {
        #region Fields

        /// <summary>
        /// Объект по которому можно отписаться
        /// </summary>
        private readonly IDisposable _subscription;

        /// <summary>
        /// Предоставляет информацию об обновлении информации от iiko
        /// </summary>
        private readonly INotificationService _notificationService;
        
        /// <summary>
        /// Предоставляет информацию о процессе заказа
        /// </summary>
        private readonly IOperationService _operationService;
        private readonly ISailPlayUserService _sailPlayUserService;

        /// <summary>
        /// Сервис добавления гостя к заказу
        /// </summary>
        private readonly IOrderUserService _orderUserService;

        /// <summary>
        /// Decides whether a scanned value is a quick check-in code; only values it rejects go on
        /// to the phone and card lookup.
        /// </summary>
        private readonly IValidateService _validateService;

        private readonly ICredentials _credentials;
        private readonly ILogger _logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public BarcodeScanHandler(
            INotificationService notificationService,            
            IOperationService operationService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IValidateService validateService,
            ICredentials credentials,
            ILogger logger
            )
        {
            _notificationService = notificationService;
            _operationService = operationService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService ;
            _validateService = validateService ;
            _credentials = credentials ;
            _logger = logger ;

            // The CompositeDisposable owns the event subscription, so disposing _subscription in
            // Dispose stops further calls to OnBarcodeScanned.
            var sub = new CompositeDisposable();
            sub.Add(_notificationService.OrderEditBarcodeScanned.Subscribe(OnBarcodeScanned));
            _subscription = sub;
        }

        #endregion

        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        #region Methods
        /// <summary>
        /// Будет выполняться при сканировании штрих-кода
        /// </summary>
        private bool OnBarcodeScanned((string barcode, IOrder order, IOperationService operationService, IViewManager viewManager) arg)
        {
            try
            {
                // When QuickCheckin accepts the barcode, the handler returns false at once without
                // looking anyone up or changing the order.
                if(!_validateService.QuickCheckin(arg.barcode))
                {
                    Clients.SailPlay.Models.UserData user = null;
                    // Phone validation is tried first, so a value that is valid both as a phone
                    // and as a card number is looked up by phone only.
                    if (new PhoneValidator().Validate(arg.barcode).IsValid)
                    {
                        arg.viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер телефона.");
                        user = _sailPlayUserService.GetUserDataByPhone(arg.barcode);
                    }
                    else if (new CardNumberValidator().Validate(arg.barcode).IsValid && (user == null || user.Status != ResponceStatus.Ok))
                    {
                        arg.viewManager.ChangeProgressBarMessage("Получение информации о пользователе через номер карты.");
                        user = _sailPlayUserService.GetUserData(arg.barcode);
                    }
                    else
                    {
                        // A value that is neither a phone nor a card number is reported to the
                        // operator and ends the scan with false.
                        _operationService.AddErrorMessage($"Значение '{arg.barcode}' не было определено как телефон или карта.");
                        return false;
                    }

                    // A null result and a response whose Status is not Ok are treated the same, as
                    // a failed lookup.
                    if (user == null || user.Status != ResponceStatus.Ok)
                    {
                        _operationService.AddErrorMessage("Не удалось получить информацию о госте.");
                        return false;
                    }

                    _orderUserService.AddUser(arg.order, user, arg.operationService);
                    // Runs only after AddUser succeeded, passing false together with the operation
                    // service, credentials and logger.
                    arg.order.SetCheckInByHand(false, arg.operationService, _credentials, _logger);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception in the lookup or in the order calls is logged and the scan reports
                // false; if SetCheckInByHand throws, the user added on the line before stays on
                // the order.
                _logger.Error(e, e.Message);
                return false;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Отписка от событий
        /// </summary>
        public void Dispose()
        {
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
