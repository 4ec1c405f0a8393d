using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис управления купонами для заказа
    /// </summary>
    public interface IOrderCouponService
    {
        /// <summary>
        /// Аппендит купон
        /// </summary>
        string AddCoupon(IOrder order, string coupon, IOperationService operationService);

        /// <summary>
        /// Возвращает все коды бонусов в заказе
        /// </summary>
        string GetCoupon(IOrder order);

        /// <summary>
        /// Возвращает все коды бонусов в заказе
        /// </summary>
        List<string> GetCoupons(IOrder order);
    }
}
