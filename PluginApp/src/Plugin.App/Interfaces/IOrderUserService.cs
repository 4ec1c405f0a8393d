using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Clients.SailPlay.Models;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Service to get/set info about users
    /// </summary>
    public interface IOrderUserService
    {
        /// <summary>
        /// Gets phone number of order's user from coupon
        /// </summary>
        /// <param name="order">Corresponding order</param>
        /// <returns>Null if there is no user</returns>
        string GetUserPhone(IOrder order);

        /// <summary>
        /// Gets phone number of order's user card
        /// </summary>
        /// <param name="order">Corresponding order</param>
        /// <returns>Null if there is no user</returns>
        string GetUserCard(IOrder order);

        /// <summary>
        /// Возвращает пользователя из кэша или базы данных
        /// </summary>
        /// <param name="order">Corresponding order</param>
        /// <param name="forceRefreshCache">Принудительное обновление кэша</param>
        /// <returns>Null if there is no user</returns>
        UserData GetUserData(IOrder order, bool forceRefreshCache = false);

        /// <summary>
        /// Добавляет данные о пользователе в заказ, и в базу для оффлайн режима
        /// </summary>
        /// <param name="order">Corresponding order</param>
        /// <param name="userData">Additional user data</param>
        /// <param name="operationService">The service that provide the methods to make changes with the order</param>
        void AddUser(IOrder order, UserData userData, IOperationService operationService);

        /// <summary>
        /// Deletes an user from order
        /// </summary>
        /// <param name="order">Corresponding order</param>
        /// <param name="operationService">The service that provide the methods to make changes with the order</param>
        /// <remarks>
        /// <para>If current user was selected from card then remove card and remove user</para>
        /// <para>If current user was selected from driverlicense or anotherwise then remove user</para>
        /// </remarks>
        void DeleteUser(IOrder order, IOperationService operationService);
    }
}
