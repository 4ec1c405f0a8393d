/*
 * Describes one reward of a marketing action: a type string, a gift price, and the SKU list read
 * from "skus".
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class Reward
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "gift_price")]
        public decimal GiftPrice { get; set; }

        [JsonProperty(PropertyName = "skus")]
        public ReadOnlyCollection<string> Skus { get; set; }
    }
}
