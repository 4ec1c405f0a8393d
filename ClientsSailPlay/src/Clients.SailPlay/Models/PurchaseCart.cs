/*
 * Mirrors the cart part of a purchase response: the applied and possible marketing actions, the
 * CartData totals and positions, and recommendation strings. PurchaseResponceContent.Cart holds
 * it, and it uses the same keys as CalcData.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class PurchaseCart
    {
        #region Basic

        [JsonProperty(PropertyName = "marketing_actions_applied")]
        public ReadOnlyCollection<MarketingAction> MarketingActionsApplied { get; set; }

        [JsonProperty(PropertyName = "possible_marketing_actions")]
        public ReadOnlyCollection<MarketingAction> PossibleMarketingActions { get; set; }

        [JsonProperty(PropertyName = "cart")]
        public CartData Cart { get; set; }

        [JsonProperty(PropertyName = "recommendations")]
        public ReadOnlyCollection<string> Recommendations { get; set; }
        #endregion        
    }
}
