using System;
using System.Collections.Generic;
using Plugin.App.Models;
using Plugin.App.Models.SailPlay;
using ReactiveUI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Окна плагина: открытие и навигация между экранами
    /// </summary>
    public interface IViewService
    {
        /// <summary>
        /// Открыть окно выбора действия лояльности и дождаться его закрытия
        /// </summary>
        /// <exception cref="OperationCanceledException">Окно закрыто без выбора действия</exception>
        void ShowActionChoiceDialog(IViewManager viewManager, IOperationService operationService, IOrder order);

        /// <summary>
        /// Открыть окно настроек плагина
        /// </summary>
        void ShowSailPlayConfigurator(IViewManager viewManager);

        /// <summary>
        /// Перейти к окну лояльности в <paramref name="screen"/>, а если его нет - открыть новое окно
        /// </summary>
        void ShowOrNavigateToLoyalty(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions windowOptions);

        /// <summary>
        /// Перейти к окну анонимного промокода в <paramref name="screen"/>, а если его нет - открыть новое окно
        /// </summary>
        void ShowOrNavigateToAnonymousPromocode(IScreen screen, IOrder order, IViewManager viewManager, IOperationService operationService, WindowOptions windowOptions);

        /// <summary>
        /// Открыть диалог ручной установки тегов гостя
        /// </summary>
        /// <returns>Теги ручной установки гостя, null если диалог закрыт без сохранения</returns>
        List<TagModel> ShowTagsEditDialog(IViewManager viewManager, string phone, string card);

        /// <summary>
        /// Перейти к выбору действия лояльности
        /// </summary>
        void NavigateToActionChoiceDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);

        /// <summary>
        /// Перейти к чекину гостя
        /// </summary>
        void NavigateToGuestCheckin(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);

        /// <summary>
        /// Перейти к регистрации гостя
        /// </summary>
        void NavigateToRegistrationDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);

        /// <summary>
        /// Перейти к выпуску новой карты гостя
        /// </summary>
        void NavigateToNewCardDialog(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order, Action<Exception> onError);

        /// <summary>
        /// Перейти к заполнению данных гостя
        /// </summary>
        void NavigateToSecondaryUserEditor(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);

        /// <summary>
        /// Перейти к анонимному промокоду
        /// </summary>
        void NavigateToAnonymousPromocode(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);

        /// <summary>
        /// Перейти к окну лояльности
        /// </summary>
        void NavigateToLoyalty(IScreen screen, IViewManager viewManager, IOperationService operationService, IOrder order);

        /// <summary>
        /// Перейти к выбору модификаторов добавляемого блюда
        /// </summary>
        void NavigateToModifyChangeDialog(IScreen screen, AddProductItem productItem, IReadOnlyList<IGroupModifier> modifiers);

        /// <summary>
        /// Модель истории бонусов гостя заказа, для показа в <paramref name="router"/>
        /// </summary>
        IRoutableViewModel NavigateToPointsHistory(RoutingState router, IScreen screen, IOrder order);

        /// <summary>
        /// Модель истории заказов гостя заказа, для показа в <paramref name="router"/>
        /// </summary>
        IRoutableViewModel NavigateToOrdersHistory(RoutingState router, IScreen screen, IOrder order);

        /// <summary>
        /// Модель привилегий гостя заказа, для показа в <paramref name="router"/>
        /// </summary>
        IRoutableViewModel NavigateToUserPrivilege(RoutingState router, IScreen screen, IOrder order);

        /// <summary>
        /// Модель предложений гостю заказа, для показа в <paramref name="router"/>
        /// </summary>
        IRoutableViewModel NavigateToOffers(RoutingState router, IScreen screen, IOperationService operationService, IOrder order);
    }
}
