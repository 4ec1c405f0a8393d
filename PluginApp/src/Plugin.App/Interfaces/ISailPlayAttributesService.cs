using Plugin.App.Services.SailPlay;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// GetOrderAttributes takes a single order, while GetClosedOrderAttributes takes a collection
    /// of orders. Both return one OrderAttributes value, so callers can treat the results alike.
    /// </summary>
    public interface ISailPlayAttributesService
    {
        /// <summary>
        /// Получить атрибуты заказа для Sail Play
        /// </summary>
        /// <param name="order">Заказ, которому нужно дать характеристику</param>
        /// <returns>Атрибуты заказа</returns>
        /// <remarks>
        /// Атрибуты заказа необходимы для того, чтобы в настройках Sail Play в левой части
        /// каждой заказа отображался список типов в правой части отображается список значений данного типа
        /// </remarks>
        OrderAttributes GetOrderAttributes(IOrder order);

        /// <summary>
        /// Получить атрибуты закрытого заказа для Sail Play
        /// </summary>
        /// <param name="orders">Заказ, которому нужно дать характеристику</param>
        /// <returns>Атрибуты заказа</returns>
        /// <remarks>
        /// Атрибуты заказа необходимы для того, чтобы в настройках Sail Play в левой части
        /// каждой заказа отображался список типов в правой части отображается список значений данного типа
        /// </remarks>
        OrderAttributes GetClosedOrderAttributes(ICollection<IOrder> orders);
    }
}
