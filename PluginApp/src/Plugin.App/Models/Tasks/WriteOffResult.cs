namespace Plugin.App.Models.Tasks
{
    using Newtonsoft.Json;

    /// <summary>
    /// Результат списания бонусов
    /// </summary>
    public class WriteOffResult
    {
        /// <summary>
        /// Итоги списания бонусов
        /// </summary>
        [JsonProperty("bonuses_spend")]
        public decimal BonusesSpend { get; set; }

        /// <summary>
        /// Сообщение об ошибке, которое нужно показать пользователю
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string WarnMessage { get; set; }
    }
}
