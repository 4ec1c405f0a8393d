using Clients.SailPlay.Models;
using Clients.SailPlay.ResponceContent;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис управляния скидками в iiko
    /// </summary>
    public interface IOrderDiscountService
    {
        /// <summary>
        /// The name is get-only, so the implementation fixes it and callers cannot change it.
        /// </summary>
        string DiscountName { get; }

        /// <summary>
        /// Обновить скидку в iiko
        /// </summary>
        void UpdateDiscount(IOrder order, CartData cartData, decimal discount, IOperationService operationService);

        /// <summary>
        /// Получить скидку по заказу
        /// </summary>
        decimal GetOrderDiscount(IOrder order);

        /// <summary>
        /// Получить тип скидки SailPlay
        /// </summary>
        /// <returns>Тип скидки SailPlay</returns>
        IDiscountType GetDiscountType();

        /// <summary>
        /// Удалить скидку из заказа
        /// </summary>
        /// <param name="order">Заказ, из которого необходимо удалить скидку</param>
        /// <param name="operationService">Сервис, для выполнения операций в iiko Office</param>
        void DeleteDiscount(IOrder order, IOperationService operationService);

        /// <summary>
        /// This needs a CalcData from the loyalty calculation, so callers must obtain one first
        /// because the order alone is not enough.
        /// </summary>
        decimal GetSailPlayDiscount(IOrder order, CalcData calc);
    }
}
