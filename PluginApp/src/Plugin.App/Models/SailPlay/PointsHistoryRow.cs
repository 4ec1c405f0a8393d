using System;

namespace Plugin.App.Models.SailPlay
{
    /// <summary>
    /// Запись в истории бонусов
    /// </summary>
    public class PointsHistoryRow
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Время заказа
        /// </summary>
        public DateTime? DateTime { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Событие
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        /// Номер заказа
        /// </summary>
        public string OrderNum { get; set; }

        /// <summary>
        /// Изменение бонусов
        /// </summary>
        public int? DeltaPoints { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Описание
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Текущий баланс бонусов
        /// </summary>
        public int? CurrentPointBalance { get; set; }
    }
}
