namespace Plugin.App.Models.SailPlay
{
    using Newtonsoft.Json;

    /// <summary>
    /// Инфо о госте
    /// </summary>
    public class GuestInfo
    {
        /// <summary>
        /// Номер телефона
        /// </summary>
        [JsonProperty("p_n")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Номер карты лояльности
        /// </summary>
        [JsonProperty("c_n")]
        public string CardNumber { get; set; }
    }
}
