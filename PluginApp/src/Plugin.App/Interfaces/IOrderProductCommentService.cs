using Clients.SailPlay.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис commented продукта
    /// </summary>
    public interface IOrderProductCommentService
    {
        /// <summary>
        /// Оплата заказа или разделение чека на другой способ оплаты 
        /// </summary>
        /// <param name="operationService">API методы для большинства операций с объектами iiko</param>
        /// <param name="order">Заказ</param>
        /// <param name="userData">Информация о пользователе</param>
        void AddCommentedProductToOrder(IOperationService operationService, IOrder order, UserData userData);

        /// <summary>
        /// Удаление commented продукта
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">API методы для большинства операций с объектами iiko</param>
        void DeleteCommentedProductFromOrder(IOrder order, IOperationService operationService);
    }
}
