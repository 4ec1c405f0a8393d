/*
 * Holds a promocode group's int status and type codes plus its enabled and apply-items-once flags,
 * with the keys "enabled" and "apply_items_once" mapped to the Is-prefixed properties.
 */
using Clients.SailPlay.Base;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class PromocodeGroup : BaseSailPlayModel
    {
        #region Basic
        [JsonProperty(PropertyName = "status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "apply_items_once")]
        public bool IsApplyItemsOnce { get; set; }

        [JsonProperty(PropertyName = "enabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }
        #endregion
    }
}
