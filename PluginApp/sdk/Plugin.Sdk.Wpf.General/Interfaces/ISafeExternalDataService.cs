using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Безопасная работа с внешними данными заказа: ошибки iiko пишутся в лог
    /// </summary>
    public interface ISafeExternalDataService
    {
        /// <summary>
        /// Записать внешние данные заказа. Ошибки пишутся в лог, кроме
        /// <see cref="Resto.Front.Api.Exceptions.EntityAlreadyInUseException"/> (заказ редактируется): она пробрасывается
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        /// <param name="order">Заказ</param>
        /// <param name="isPublic">Видны ли данные другим плагинам</param>
        /// <param name="credentials">Учетные данные</param>
        void SafeSetExternalData(string key, string value, IOrder order, bool isPublic, ICredentials credentials);

        /// <summary>
        /// Получить внешние данные заказа, null если их нет или iiko вернула ошибку
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="order">Заказ</param>
        string SafeGetExternalData(string key, IOrder order);
    }
}
