using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Helpers
{
    /// <summary>
    /// Номера заказов в рамках SailPlay
    /// </summary>
    public static class OrderNumSailPlayHelper
    {
        /// <summary>
        /// Длина номера заказа в SailPlay
        /// </summary>
        private const int SailPlayNumberLength = 6;

        /// <summary>
        /// Получить номер заказа в SailPlay (order_num), уникальный для каждого заказа iiko
        /// </summary>
        /// <param name="order">Заказ iiko</param>
        public static string GetOrderNum(this IOrder order)
        {
            // This uses the order Guid rather than the order number, and the result is not padded
            // to SailPlayNumberLength.
            return order.Id.ToString();
        }

        /// <summary>
        /// Привести номер к виду SailPlay: номер фиксированной длины, дополненный нулями слева
        /// </summary>
        /// <param name="number">Номер</param>
        public static string GetSailPlayNumber(this string number)
        {
            // PadLeft never truncates. "42" becomes "000042", and a seven-character number is
            // returned unchanged.
            return number.PadLeft(SailPlayNumberLength, '0');
        }
    }
}
