/*
 * Pairs a text value with the marketing action it belongs to; CartData.TextBlocks holds a list of
 * these.
 */
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class PurchaseCartTextBlock
    {
        #region Basic

        [JsonProperty(PropertyName = "marketing_action")]
        public MarketingAction MarketingAction { get; set; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
        #endregion
    }
}
