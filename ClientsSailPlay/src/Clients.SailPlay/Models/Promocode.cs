/*
 * Describes one promocode from the promocodes list response: its number and linked order, whether
 * it can be applied, usage counters, expiry, referral and publish flags, its group, and both the
 * possible and the applied marketing actions.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class Promocode
    {
        #region Basic
        [JsonProperty(PropertyName = "can_be_applied")]
        public bool CanBeApplied { get; set; }

        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "order_num")]
        public string OrderNum { get; set; }

        [JsonProperty(PropertyName = "possible_marketing_action")]
        public ReadOnlyCollection<MarketingAction> PossibleMarketingAction { get; set; }

        [JsonProperty(PropertyName = "marketing_action")]
        public ReadOnlyCollection<MarketingAction> MarketingAction { get; set; }

        /// <summary>
        /// ReceiptedCount, AppliedCount and AppliedTimes are separate int counters taken as sent
        /// under their own keys; nothing here derives one from another.
        /// </summary>
        [JsonProperty(PropertyName = "receipted_count")]
        public int ReceiptedCount { get; set; }

        [JsonProperty(PropertyName = "applied_count")]
        public int AppliedCount { get; set; }

        [JsonProperty(PropertyName = "applied_times")]
        public int AppliedTimes { get; set; }

        [JsonProperty(PropertyName = "is_expired")]
        public bool IsExpired { get; set; }

        [JsonProperty(PropertyName = "is_referral")]
        public bool IsReferral { get; set; }

        [JsonProperty(PropertyName = "is_published")]
        public bool IsPublished { get; set; }

        [JsonProperty(PropertyName = "group")]
        public PromocodeGroup Group { get; set; }
        #endregion
    }
}
