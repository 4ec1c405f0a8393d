using Clients.SailPlay.ResponceContent;
using Clients.SailPlay.Models;
using Clients.SailPlay.Params;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using Plugin.App.Models.SailPlay;
using Plugin.App.Services.SailPlay;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Сервис программы лояльности Sail Play
    /// </summary>
    public interface ILoyaltySailPlayService
    {
        /// <summary>
        /// Получить предпочтения пользователя
        /// </summary>
        List<PreferenceItem> GetPreference(KeyValuePair<UserIdParam, object> userIdParam);

        /// <summary>
        /// Получает расчетные данные продаж баллами, скидками
        /// </summary>
        /// <param name="order">Заказ реквизиты которого будем использовать для расчета</param>
        /// <param name="requestTimeout">Определенный таймаут, для особых случаев</param>
        /// <returns>Расчетные данные продаж баллами, скидками</returns>
        CalcData GetCalc(IOrder order, int? requestTimeout = null);

        /// <summary>
        /// Получить параметры корзины для Sail Play
        /// </summary>
        /// <param name="order">Заказ, параметры которого будут использоваться для заполнения параметров корзины</param>
        /// <returns>Параметры корзины для Sail Play</returns>
        /// <remarks>
        /// Параметры корзины используются для того, чтобы отчеты по транзакциям в личном кабинете Sail Play
        /// были информативны и более удобочитаемы
        /// Каждый параметр является key-value, где первый (key) - код значения, который настроен в Sail Play,
        /// а второй (value) - значение, соответствующее параметру
        /// </remarks>
        Dictionary<CalcParam, object> GetCalcParameters(IOrder order);

        /// <summary>
        /// Получить максимально возможное кол-во очков для заказа
        /// </summary>
        /// <param name="order">Заказ, для которого будет производиться расчет</param>
        /// <returns>Максимально возможное кол-во очков для заказа</returns>
        /// <remarks>
        /// Расчет производится только в том случае, если для заказа был получен расчет скидки (<see cref="GetCalc"/>)
        /// и карта пользователя скидки является картой Sail Play
        /// 
        /// Если ни одно из условий не соблюдено, расчет не будет произведен
        /// </remarks>
        decimal GetPointsMax(IOrder order);

        /// <summary>
        /// Проверяет введенный промокод
        /// </summary>
        /// <param name="promocode">Введенный промокод</param>
        /// <param name="phone">Телефон</param>
        /// <returns>Статус проверки введенного промокода</returns>
        LoyaltySailPlayService.PromocodeStatus CheckPromocode(string promocode, string phone = null);

        /// <summary>
        /// Удаляет чек из SailPlay
        /// </summary>
        /// <param name="order">Заказ, чек которого будет удален из SailPlay</param>
        /// <returns>Результат удаления чека из SailPlay</returns>
        /// <remarks>
        /// Данный запрос необходим для того, чтобы информация о продажах в отчетах SailPlay была актуальной
        /// </remarks>
        DeletedPurchaseResponceContent DeleteOrder(IOrder order);

        /// <summary>
        /// Отправляет чек в SailPlay
        /// </summary>
        /// <param name="order">Заказ, чек которого будет отправлен в SailPlay</param>
        /// <returns>Результат отправки чека в SailPlay</returns>
        /// <remarks>
        /// Данный запрос необходим для того, чтобы информация о продажах в отчетах SailPlay была актуальной
        /// </remarks>
        PurchaseResponceContent SendOrder(IOrder order);

        /// <summary>
        /// Получает количество баллов, которые будут использованы для заказа
        /// </summary>
        /// <returns>Количество баллов, которые будут использованы для заказа</returns>
        /// <remarks>
        /// Данные баллов сохраняются в прилипшеве к заказу, поэтому они доступны в течении всей жизни плагина
        /// </remarks>
        decimal GetProvisionalPoints(IOrder order);

        /// <summary>
        /// Получает количество баллов, которые будут использованы для родительского заказа во время разделения чека.
        /// </summary>
        /// <param name="orderId">Id родительского заказа</param>
        /// <returns>Количество баллов, которые будут использованы для заказа</returns>
        /// <remarks>
        /// Данные баллов сохраняются в прилипшеве к заказу, поэтому они доступны в течении всей жизни плагина
        /// </remarks>
        decimal GetParentProvisionalPoints(Guid orderId);

        /// <summary>
        /// Удаляет данные о кол-ве баллов, которые будут использованы для заказа
        /// </summary>
        void ClearProvisionalPoints(IOrder order);

        /// <summary>
        /// Добавить кол-во баллов,которые будут использованы для заказа
        /// </summary>
        /// <param name="points">Количество баллов для использования</param>
        /// <param name="order">Заказ, для которого используются баллы</param>
        /// <param name="isSplit">Если <see langword="true"/> то выполнится обновление информации о заказе 
        ///             в программе лояльности, если <see langword="false"/> добавление будет выполнено
        ///             только в прилипон заказа</param>
        /// <remarks>
        /// Данные сохраняются в прилипон заказа
        /// </remarks>
        void AddProvisionalPoints(decimal points, IOrder order, bool isSplit = false);

        /// <summary>
        /// Добавить или обновить информацию об оплатах по заказу
        /// </summary>
        /// <param name="order">Заказ, для которого необходимо учесть скидки и/или баллы</param>
        /// <param name="operationService">Сервис, для выполнения операций в iiko Office</param>
        /// <remarks>
        /// Метод работает с заказом, имеющим любой статус (даже закрытый заказ)
        /// </remarks>
        void AddOrUpdatePayments(IOrder order, IOperationService operationService);

        /// <summary>
        /// This is scoped to a single order, so call it for each order whose calculation must be
        /// redone.
        /// </summary>
        void ClearCalcCache(IOrder order);
    }
}
