namespace Plugin.App.Models.SailPlay
{
    using Newtonsoft.Json;

    /// <summary>
    /// Тело запроса QuickCheckin
    /// </summary>
    public class QuickCheckinData
    {
        /// <summary>
        /// Инфо о госте
        /// </summary>
        [JsonProperty("gst")]
        public GuestInfo GuestInfo { get; set; }

        /// <summary>
        /// Промокод
        /// </summary>
        [JsonProperty("p_code")]
        public string Promocode { get; set; }
    }
}
