/*
 * Finds the payment type used for paying with loyalty points and totals how much of an order was
 * paid with it. GetPointPaymentType first looks for a type named SailPlay in any letter case, then
 * for the type whose payment system key is "sp_points". GetPointsCount calls it again on every
 * use, so the result is never cached between calls.
 */
using System;
using System.Linq;
using Plugin.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Serilog;

namespace Plugin.App.Services.SailPlay
{
    /// <summary>
    ///     Сервис платежей
    /// </summary>
    public sealed class OrderPaymentService : IOrderPaymentService
    {
        private readonly IOperationService _operationService;

        /// <summary>
        ///     Конструктор
        /// </summary>
        /// <param name="operationService">Системный сервис</param>
        public OrderPaymentService(IOperationService operationService)
        {
            _operationService = operationService;
        }

        /// <summary>
        ///     Получить тип оплаты баллами
        /// </summary>
        /// <returns>Тип оплаты баллами</returns>
        public IPaymentType GetPointPaymentType()
        {
            var paymentType = _operationService.GetPaymentTypes().FirstOrDefault(i => i.Name.Equals("SailPlay", StringComparison.OrdinalIgnoreCase));
           
            if (paymentType is null)
            {
                try
                {
                    // SingleOrDefault throws when more than one type has this key; that case is
                    // logged and yields null, the same as when nothing matches.
                    paymentType = _operationService.GetPaymentTypes().SingleOrDefault(item => _operationService.GetPaymentSystemKey(item) == "sp_points");
                }
                catch (InvalidOperationException e)
                {
                        paymentType = null;
                        Log.Information("Ошибка получения бонусного типа оплаты. По ключу бонусного типа оплаты настроено более одного платежа в iikoOffice: {ErMsg}", e.Message);


                }
            }
            

            return paymentType;
        }

        /// <summary>
        ///     Получить сумму оплаты баллами
        /// </summary>
        /// <returns>Сумма оплаты баллами</returns>
        public decimal GetPointsCount(IOrder order)
        {
            var paymentType = GetPointPaymentType();
            if (paymentType is null)
            {
                return decimal.Zero;
            }

            // Payments are matched by type id and their sums added, so 300 paid in points plus 200
            // in cash on one order gives 300.
            return order.Payments.Where(item => item.Type.Id == paymentType.Id).Sum(item => item.Sum);
        }
    }
}
