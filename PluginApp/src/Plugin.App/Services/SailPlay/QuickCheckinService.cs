/*
 * Handles QR scans that carry quick check-in data while an order is being edited. The constructor
 * subscribes OnBarcodeScanned to the notification service's barcode stream. Each scan is
 * validated, stripped of its prefix and deserialized into QuickCheckinData. With guest data, the
 * guest is looked up by phone or card and attached, the order is marked as checked in not by hand,
 * any promocode is checked with the guest's phone, and the loyalty window opens. With only a
 * promocode, it must apply successfully before the anonymous promocode window opens; Dispose ends
 * the subscription.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Models.SailPlay;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;
using Plugin.App.Extensions;
using Plugin.App.Enums;
using Plugin.App.Helpers;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using ReactiveUI;

namespace Plugin.App.Services.SailPlay
{
    /// <summary>
    /// Сервис по работе с быстрым чек-ином
    /// </summary>
    public sealed class QuickCheckinService: IQuickCheckinService, IDisposable
    {
        /// <summary>
        /// Holds the barcode-scan subscription made in the constructor; disposing it stops scan
        /// handling.
        /// </summary>
        private readonly IDisposable _subscription;
        private readonly IViewService _viewService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly IOrderUserService _orderUserService;
        private readonly IOperationService _operationService;
        private readonly IValidateService _validateService;
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IOrderCouponService _couponService;
        private readonly IDialogService _dialogService;
        private readonly INotificationService _notificationService;
        private readonly Resto.Front.Api.Data.Security.ICredentials _credentials;
        private readonly ILogger _logger;
        /// <summary>
        /// Passed to every navigation call so the opened windows are told they were opened by a
        /// quick check-in.
        /// </summary>
        private readonly WindowOptions _windowOptions;
        
        public QuickCheckinService(
            IViewService viewService,
            ISailPlayUserService sailPlayUserService,
            IOrderUserService orderUserService,
            IOperationService operationService,
            IValidateService validateService,
            ILoyaltySailPlayService loyaltyService,
            IOrderCouponService couponService,
            IDialogService dialogService,
            INotificationService notificationService,
            Resto.Front.Api.Data.Security.ICredentials credentials,
            ILogger logger)
        {
            _notificationService = notificationService;
            _viewService = viewService;
            _sailPlayUserService = sailPlayUserService;
            _orderUserService = orderUserService;
            _operationService = operationService;
            _validateService = validateService;
            _loyaltyService = loyaltyService;
            _couponService = couponService;
            _dialogService = dialogService;
            _credentials = credentials;
            _logger = logger;
            _windowOptions = new WindowOptions { OpenKind = OpenKind.QuickCheckin };

            var subscription = new System.Reactive.Disposables.CompositeDisposable();
            // The subscription starts in the constructor, so scans are handled as soon as the
            // service exists and until Dispose.
            subscription.Add(_notificationService.OrderEditBarcodeScanned.Subscribe(OnBarcodeScanned));
            _subscription = subscription;
        }

        /// <summary>
        /// Метод для конвертации кода из QR-кода в данные для быстрого чек-ина
        /// </summary> 
        public QuickCheckinData ConvertFromBarcode(string scanValue)
        {
            try
            {
                // Removes the first four characters, the length of "s_p:", without checking that
                // they match; e.g. "s_p:{...}" becomes "{...}". A shorter string makes Remove
                // throw, which the catch turns into null.
                scanValue = scanValue.Remove(0, "s_p:".Count());
                _logger.Information("QuickCheckin QR scanned: {@QR}", scanValue);
                return JsonConvert.DeserializeObject<QuickCheckinData>(scanValue);
            }
            catch (Exception e)
            {
                // Any failure, including malformed JSON, is logged and reported as null so callers
                // only need a null check.
                _logger.Error(e, "Failed to convert scanned QuickCheckin QR code, ErrorMessage: {ErMsg}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Метод обработки значения qr-кода и навигации к нужному окну. Если значение qr-кода подходящее то возвращает true иначе false
        /// </summary>
        /// <param name="scanValue">Значение qr-кода.</param>
        /// <param name="order">Текущий заказ.</param>
        /// <param name="viewManager">UI менеджер.</param>
        /// <param name="operationService">Сервис операций.</param>
        /// <param name="screen">Хост экрана.</param>
        public bool TryHandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService operationService = null, IScreen screen = null)
        {
            // If the validation service rejects the value, this returns false with no message or
            // dialog.
            if (!_validateService.QuickCheckin(scanValue))
            {
                return false;
            }
            
            return HandleAndNavigate(scanValue, order, viewManager, operationService, screen);
        }
        
        private bool HandleAndNavigate(string scanValue, IOrder order, IViewManager viewManager, IOperationService operationService = null, IScreen screen = null)
        {
            // Falls back to the injected operation service when the caller passes none.
            operationService ??= _operationService;
            var quickCheckinData = ConvertFromBarcode(scanValue);

            if (quickCheckinData == null)
            {
                operationService.AddWarningMessage("Отсканирован некорректный qr-код");
                return false;
            }

            // The guest branch returns true even if the lookup or the promocode fails: those only
            // produce messages, and the loyalty window still opens.
            if (quickCheckinData.HasGuest())
            {
                if (!TryAddUser(quickCheckinData, operationService, order))
                {
                    _operationService.AddErrorMessage("Не удалось получить информацию о госте.");
                }
                // Runs whether or not the guest was found; false records that this check-in came
                // from a QR code.
                order.SetCheckInByHand(false, operationService, _credentials, _logger);

                if (quickCheckinData.HasPromocode())
                {
                    // The phone is passed so the promocode check can take the guest into account;
                    // the result is ignored here.
                    TryApplyPromocode(quickCheckinData.Promocode, order, quickCheckinData.GuestInfo.PhoneNumber);
                }
            
                _viewService.ShowOrNavigateToLoyalty(screen, order, viewManager, operationService, _windowOptions);
                return true;
            }

            // An anonymous promocode must apply successfully, otherwise no window opens and the
            // scan counts as unhandled.
            if (quickCheckinData.HasPromocode())
            {
                if (!TryApplyPromocode(quickCheckinData.Promocode, order))
                {
                    return false;
                }
            
                _viewService.ShowOrNavigateToAnonymousPromocode(screen, order, viewManager, operationService, _windowOptions);
                return true;
            }
            
            // Reached when the data has neither guest nor promocode.
            operationService.AddWarningMessage("Отсканирован некорректный qr-код");
            return false;
        }


        /// <summary>
        /// Handler for the scan stream; no screen is passed, and exceptions are logged with the
        /// order number and swallowed rather than passed back to the stream.
        /// </summary>
        private bool OnBarcodeScanned((string scanValue, IOrder order, IOperationService operationService, IViewManager viewManager) arg)
        {
            try
            {
                if (TryHandleAndNavigate(arg.scanValue, arg.order, arg.viewManager, arg.operationService))
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e,"При обработке сценария быстрого чекина для заказа №{Number} произошла ошибка: {Message}", arg.order.Number, e.Message);
            }

            return false;
        }

        /// <summary>
        /// Метод для регистрации(авторизации) гостя по данным быстрого чек-ина
        /// </summary>
        private bool TryAddUser(QuickCheckinData quickCheckin, IOperationService operationService, IOrder order)
        {
            Clients.SailPlay.Models.UserData userData;
            
            // The phone number is preferred; the card number is used only when the phone is null
            // or empty.
            if (!string.IsNullOrEmpty(quickCheckin.GuestInfo.PhoneNumber))
            {
                userData = _sailPlayUserService.GetUserDataByPhone(quickCheckin.GuestInfo.PhoneNumber);
            } 
            else
            {
                userData = _sailPlayUserService.GetUserData(quickCheckin.GuestInfo.CardNumber);
            }
                
            // Only an Ok status counts; a null result or any other status leaves the order
            // untouched and returns false.
            if (userData != null && userData.Status == Clients.SailPlay.Enums.ResponceStatus.Ok)
            {
                _orderUserService.AddUser(order, userData, operationService);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Метод для регистрации промокода по данным быстрого чек-ина 
        /// </summary>
        private bool TryApplyPromocode(string promocode, IOrder order, string phone = null)
        {
            try
            {
                var checkPromocode = _loyaltyService.CheckPromocode(promocode, phone);
                if (checkPromocode == LoyaltySailPlayService.PromocodeStatus.Ok)
                {
                    try
                    {
                        // The order is re-read by id and the coupon is added to that instance;
                        // EntityAlreadyInUseException is ignored, and the result is still true
                        // because the promocode was valid.
                        order = _operationService.GetOrderById(order.Id);
                        _couponService.AddCoupon(order, promocode, _operationService);
                    }
                    catch (EntityAlreadyInUseException) {}
                    
                    return true;
                }
                
                // Each failed status gets its own notification; any status other than NotFound and
                // NotAvailable gets the generic one.
                if (checkPromocode == LoyaltySailPlayService.PromocodeStatus.NotFound)
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не был найден.", "ОК");
                }
                else if (checkPromocode == LoyaltySailPlayService.PromocodeStatus.NotAvailable)
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не доступен.", "ОК");
                }
                else
                {
                    _dialogService.ShowNotification("Ошибка добавления промокода", "Промокод не был добавлен.", "ОК");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the check, the order lookup or the dialogs are logged, and the
                // method returns false.
                _logger.Error(e, e.Message);
            }
            
            return false;
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
