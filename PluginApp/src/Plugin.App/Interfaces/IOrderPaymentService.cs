using Resto.Front.Api.Data.MenuCategories;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис, для работы с оплатами заказа
    /// </summary>
    public interface IOrderPaymentService
    {
        /// <summary>
        /// Получает тип бонусной оплаты
        /// </summary>
        /// <returns>Тип, по которому можно определить является ли оплата бонусной каким-либо из плагинов</returns>
        IPaymentType GetPointPaymentType();

        /// <summary>
        /// Получает количество бонусов из оплаты заказа
        /// </summary>
        /// <param name="order">Заказ, из которого производится получение кол-ва бонусов</param>
        /// <returns>Кол-во бонусов</returns>
        /// <remarks>
        /// Если не было никаких бонусных оплат, то результатом выполнения метода будет <c>0</c>
        /// </remarks>
        decimal GetPointsCount(IOrder order);
    }
}
