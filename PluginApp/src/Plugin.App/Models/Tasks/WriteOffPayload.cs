namespace Plugin.App.Models.Tasks
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Модель для списания бонусов
    /// </summary>
    public class WriteOffPayload
    {
        /// <summary>
        /// Id заказа
        /// </summary>
        [JsonProperty("order_id")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Списать бонусы
        /// </summary>
        [JsonProperty("bonuses_spend")]
        public decimal BonusesSpend { get; set; }

        /// <summary>
        /// Списать максимальное количество бонусов
        /// </summary>
        [JsonProperty("is_bonuses_spend_max")]
        public bool IsBonusesSpendMax { get; set; }
    }
}
