using System;

namespace Plugin.App.Models.SailPlay
{
    /// <summary>
    /// Запись в истории заказов
    /// </summary>
    public class OrderHistoryRow
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Время заказа
        /// </summary>
        public DateTimeOffset DateTime { get; set; }

        /// <summary>
        /// Номер заказа
        /// </summary>
        public string OrderNum { get; set; }

        /// <summary>
        /// Цена заказа
        /// </summary>
        public string OrderPrice { get; set; }
    }
}
