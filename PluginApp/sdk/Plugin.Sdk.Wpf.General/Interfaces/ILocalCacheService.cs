using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Локальный кэш плагина: значения по ключу и заказу
    /// </summary>
    public interface ILocalCacheService
    {
        /// <summary>
        /// Сохранить значение
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="value">Значение</param>
        /// <param name="orderId">Id заказа</param>
        void Insert<T>(string key, T value, Guid orderId);

        /// <summary>
        /// Получить значение, default если его нет
        /// </summary>
        /// <param name="key">Ключ</param>
        /// <param name="orderId">Id заказа</param>
        T Get<T>(string key, Guid orderId);
    }
}
