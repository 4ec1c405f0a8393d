/*
 * Adds two buttons to the plugins menu and one to the order edit screen, and routes each press to
 * the view, dialog or basket services. The configurator and nomenclature buttons first check admin
 * permission through the view manager, and otherwise show an error dialog. Nomenclature sending
 * runs on a background task with start and finish notifications. The loyalty button opens the
 * action choice dialog for the current order. All three registrations share one composite
 * disposable released in Dispose, and every handler logs exceptions instead of rethrowing them.
 */
using Autofac;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Reactive.Disposables;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.App.Interfaces;
using Plugin.Sdk.Extensions;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработчик кнопок плагина
    /// </summary>
    [Precreation]
    public sealed class PluginButtonHandler : IEventsHandler
    {
        private readonly IDisposable _subscription;
        private readonly IOperationService _operations;
        private readonly IViewService _viewService;
        private readonly IDialogService _dialogService;
        private readonly ISailPlayBasketService _basketService;
        private readonly ILogger _logger;

        /// <param name="operations">API методы для большинства операций с объектами iiko</param>
        /// <param name="viewService">Представление экранов выбора действий</param>
        /// <param name="dialogService">Представление окна с сообщением</param>
        public PluginButtonHandler(IOperationService operations, IViewService viewService, IDialogService dialogService, ISailPlayBasketService basketService, ILogger logger)
        {
            _operations = operations;
            _viewService = viewService;
            _dialogService = dialogService;
            _basketService = basketService;
            _logger = logger;
            // Each registration call returns a disposable, so disposing this composite releases
            // all three buttons at once.
            _subscription = new CompositeDisposable
            {
                _operations.AddButtonToPluginsMenu("Конфигурация SailPlay", OpenSailPlayConfigurator),
                _operations.AddButtonToPluginsMenu("Отправка номенклатуры SailPlay", SendSailPlayNomenclature),
                _operations.AddButtonToOrderEditScreen("Лояльность", OnLoyaltyButton)
            };
        }

        public ILoyaltySailPlayService LoyaltyService => PluginContext.Container.Resolve<ILoyaltySailPlayService>();

        /// <summary>
        /// Происходит при нажатии кнопки плагина
        /// </summary>
        /// <param name="arg">
        /// Item1 - Текущий экранный заказ
        /// Item2 - Сервис операций с заказом
        /// Item3 - Управление экранами
        /// </param>
        private void OnLoyaltyButton((IOrder, IOperationService, IViewManager) arg)
        {
            try
            {
                // Delivery orders are ignored, so pressing the button on one does nothing.
                if (arg.Item1 is IDeliveryOrder)
                {
                    return;
                }

                // The arguments are reordered for the dialog: view manager first, then the
                // operation service, then the order.
                _viewService.ShowActionChoiceDialog(arg.Item3, arg.Item2, arg.Item1);
            }
            // если окно лояльности закрыли.                
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private void OpenSailPlayConfigurator((IViewManager, IReceiptPrinter) arg)
        {
            try
            {
                // Permission is judged from the view manager passed with the menu press; the
                // printer in the tuple is not used.
                if (arg.Item1.CheckAdminPermission())
                {
                    _viewService.ShowSailPlayConfigurator(arg.Item1);
                }
                else
                {
                    _dialogService.ShowNotification("Ошибка", $"Для конфигурации плагина необходимо использовать пин код пользователя с правами администратора.", "Назад");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private void SendSailPlayNomenclature((IViewManager, IReceiptPrinter) arg)
        {
            try
            {
                if (arg.Item1.CheckAdminPermission())
                {
                    // The sync runs off the calling thread and is not awaited, so the handler
                    // returns at once. Its exceptions are caught inside the task because the outer
                    // catch cannot see them.
                    Task.Run(() =>
                    {
                        try
                        {
                            _operations.AddNotificationMessage("Запущена синхронизация номенклатуры.");
                            _basketService.SendNomenclature();
                            // The finish message is added only if SendNomenclature returns without
                            // throwing.
                            _operations.AddNotificationMessage("Завершена синхронизация номенклатуры.");
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, e.Message);
                        }
                    });
                }
                else
                {
                    _dialogService.ShowNotification("Ошибка", $"Для отправки номенклатуры необходимо использовать пин код пользователя с правами администратора.", "Назад");
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Освобождение ресурсов плагина
        /// </summary>
        public void Dispose()
        {
            // Disposing releases the button registrations; it does not cancel a nomenclature task
            // that is already running.
            _subscription.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
