/*
 * Holds the SKU of a cart position's category, read from "sku" and referenced by
 * PurchaseCartPosition.Category.
 */
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class PositionCategory : BaseSailPlayModel
    {
        #region Basic

        [JsonProperty(PropertyName = "sku")]
        public string Sku { get; set; }
        #endregion
    }
}
