namespace Plugin.App.Models.Tasks
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// Параметры для checkin
    /// </summary>
    public class GuestCheckinPayload
    {
        /// <summary>
        /// Id заказа
        /// </summary>
        [JsonProperty("order_id")]
        public Guid OrderId { get; set; }

        /// <summary>
        /// Телефон клиента
        /// </summary>
        [JsonProperty("guest_phone")]
        public string GuestPhone { get; set; }

        /// <summary>
        /// Номер карты клиента
        /// </summary>
        [JsonProperty("guest_card")]
        public string GuestCard { get; set; }

        /// <summary>
        /// Списываемые бонусы
        /// </summary>
        [JsonProperty("bonuses_spend")]
        public decimal BonusesSpend { get; set; }

        /// <summary>
        /// Списание максимального количества бонусов
        /// </summary>
        [JsonProperty("is_bonuses_spend_max")]
        public bool IsBonusesSpendMax { get; set; }
    }
}
