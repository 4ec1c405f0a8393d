using System;
using System.Collections.Generic;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис работы с заказами iiko (разделение счета)
    /// </summary>
    public interface IOrderService
    {
        /// <summary>
        /// Получить указанный заказ и все его дочерние заказы
        /// </summary>
        /// <param name="orderId">Id интересующего заказа</param>
        IReadOnlyCollection<IOrder> GetOrders(Guid orderId);

        /// <summary>
        /// Проверить, является ли счет разделенным
        /// </summary>
        /// <param name="order">Интересующий заказ</param>
        /// <param name="operationService">Сервис для работы с заказом</param>
        bool IsSplitOrder(IOrder order, IOperationService operationService);
    }
}
