namespace Plugin.App.Models.Tasks
{
    using Clients.SailPlay.ResponceContent;
    using Newtonsoft.Json;

    /// <summary>
    /// Результат выполнения метода GuestCheckin
    /// </summary>
    public class GuestCheckinResult
    {
        /// <summary>
        /// Данные, которые пришли из SailPlay 
        /// </summary>
        [JsonProperty("calc_data")]
        public CalcData CalcData { get; set; }

        /// <summary>
        /// Сообщение об ошибке, которое нужно показать пользователю
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string WarnMessage { get; set; }

        /// <summary>
        /// Детали списания бонусов
        /// </summary>
        [JsonProperty("write_off_result", NullValueHandling = NullValueHandling.Ignore)]
        public WriteOffResult WriteOffResult { get; set; }
    }
}
