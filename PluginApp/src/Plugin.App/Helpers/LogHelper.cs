using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.App.Helpers
{
    /// <summary>
    /// Журналирование скидок и бонусов заказа
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// Записать в журнал скидку и бонусы, которые применены к заказу, и сравнить их с рассчитанными SailPlay
        /// </summary>
        /// <param name="logger">Логгер</param>
        /// <param name="operationService">Сервис для работы с заказом</param>
        /// <param name="orderDiscountService">Сервис скидок SailPlay</param>
        /// <param name="paymentService">Сервис бонусных оплат</param>
        /// <param name="order">Заказ</param>
        /// <param name="sailPlayDiscount">Скидка, рассчитанная SailPlay</param>
        /// <param name="points">Бонусы, которые должны быть списаны</param>
        public static void LogAppliedDiscounts(
            ILogger logger,
            IOperationService operationService,
            IOrderDiscountService orderDiscountService,
            IOrderPaymentService paymentService,
            IOrder order,
            decimal sailPlayDiscount,
            decimal points)
        {
            // The order is read again by Id so the log shows the discount and points now on the
            // order, not those of the instance passed in.
            order = operationService.GetOrderById(order.Id);
            var appliedDiscount = orderDiscountService.GetOrderDiscount(order);
            var appliedPoints = paymentService.GetPointsCount(order);

            logger.Information(
                "Order {Number}:{Id}: SailPlay discount {AppliedDiscount} of {Discount}, points payment {AppliedPoints} of {Points}, result sum {ResultSum}",
                order.Number, order.Id, appliedDiscount, sailPlayDiscount, appliedPoints, points, order.ResultSum);

            // The comparison is exact, so any difference, even in the last decimal digit, raises a
            // warning. Nothing is corrected here.
            if (appliedDiscount != sailPlayDiscount || appliedPoints != points)
            {
                logger.Warning(
                    "Order {Number}:{Id}: applied discount {AppliedDiscount} and points {AppliedPoints} differ from SailPlay discount {Discount} and points {Points}",
                    order.Number, order.Id, appliedDiscount, appliedPoints, sailPlayDiscount, points);
            }
        }
    }
}
