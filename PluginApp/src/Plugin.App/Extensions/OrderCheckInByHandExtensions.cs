namespace Plugin.App.Extensions
{
    using System;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Extensions;
    using Serilog;

    public static class OrderCheckInByHandExtensions
    {
        private const string CheckInByHandKey = "CheckInByHandKey";

        /// <summary>
        /// Установить атрибут, была ли выполнена авторизация в ручную или нет (скеном)
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="value">Значение, было ли выполнено ручное добавление</param>
        /// <param name="operationService">Сервис для работы с iiko</param>
        /// <param name="credentials">Учетные данные сотрудника</param>
        /// <param name="logger">Логгер</param>
        public static void SetCheckInByHand(
            this IOrder order,
            bool value,
            IOperationService operationService,
            ICredentials credentials,
            ILogger logger)
        {
            try
            {
                // The order is fetched again by Id so the external data is written against its
                // current state rather than against the instance passed in.
                order = operationService.GetOrderById(order.Id);

                // The value is stored as bool.ToString(), "True" or "False", which bool.TryParse
                // in GetCheckInByHand reads back.
                operationService.AddOrderExternalData(CheckInByHandKey, value.ToString(), true, order, credentials);
            }
            catch (Exception exception)
            {
                // Failures are only logged, so the caller is never told that the attribute was not
                // saved.
                logger.Error("Failed to add external data about the CheckInByHand attribute to the order [{Number}], error: {ErrorMessage}", order.Number, exception.Message);
            }
        }

        /// <summary>
        /// Выполнялась ли авторизация сканом?
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="operationService">Сервис для работы с iiko</param>
        /// <returns>Значение, было ли выполнено ручное добавление</returns>
        public static bool? GetCheckInByHand(this IOrder order, IOperationService operationService)
        {
            // Null is returned when the key is absent or empty and when the stored text is not a
            // bool, so null means unknown, not false.
            var externalData = operationService.TryGetOrderExternalDataByKey(order, CheckInByHandKey);

            // Чтобы можно было удалить плагин без последствий для заказов в будущем. Цена некоторой оптимизации - бонусы в истории могут появиться через какое-то время, так что в будущем, можно убрать для оптимизации, зная, что если не добавили точных данных, то все равно замечений не было
            if (string.IsNullOrEmpty(externalData))
            {
                return default;
            }

            if (bool.TryParse(externalData, out var value))
            {
                return value;
            }

            return default;
        }
    }
}
