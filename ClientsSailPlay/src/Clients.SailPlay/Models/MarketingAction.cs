/*
 * Describes a marketing action as returned in cart, promocode and balance responses: its status,
 * client and service messages, alias, end date, rewards, a string-to-string attribute map, and an
 * optional remaining count, quantity and discount.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class MarketingAction : BaseSailPlayModel
    {
        #region Basic

        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "client_msg")]
        public string ClientMsg { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "service_msg")]
        public string ServiceMsg { get; set; }

        [JsonProperty(PropertyName = "rewards")]
        public ReadOnlyCollection<Reward> Rewards { get; set; }

        [JsonProperty(PropertyName = "attributes")]
        public ReadOnlyDictionary<string, string> Attributes { get; set; }

        [JsonProperty(PropertyName = "alias")]
        public string Alias { get; set; }

        [JsonProperty(PropertyName = "till_date")]
        public System.DateTimeOffset TillDate { get; set; }

        /// <summary>
        /// The three remaining values are nullable, so a missing or null key leaves them null
        /// rather than zero; TillDate is not nullable and stays default(DateTimeOffset) when the
        /// key is absent.
        /// </summary>
        [JsonProperty(PropertyName = "remaining_count")]
        public decimal? RemainingCount { get; set; }

        [JsonProperty(PropertyName = "remaining_quantity")]
        public decimal? RemainingQuantity { get; set; }

        [JsonProperty(PropertyName = "remaining_discount")]
        public decimal? RemainingDiscount { get; set; }
        #endregion
    }
}
