/*
 * Carries the cart totals read from JSON: the position count, total price and points,
 * discount-point limits, extra points, text blocks, and a per-position breakdown as
 * PurchaseCartPosition items.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class CartData : BaseSailPlayModel
    {
        #region Basic

        [JsonProperty(PropertyName = "positions_count")]
        public int PositionsCount { get; set; }

        [JsonProperty(PropertyName = "extra_points")]
        public ExtraPoints ExtraPoints { get; set; }

        [JsonProperty(PropertyName = "total_points")]
        public decimal TotalPoints { get; set; }

        [JsonProperty(PropertyName = "text_blocks")]
        public ReadOnlyCollection<PurchaseCartTextBlock> TextBlocks { get; set; }

        [JsonProperty(PropertyName = "total_price")]
        public decimal TotalPrice { get; set; }

        [JsonProperty(PropertyName = "total_discount_points_max_for_user")]
        public int TotalDiscountPointsMaxForUser { get; set; }

        /// <summary>
        /// Has no JsonProperty, so Json.NET maps it by the property name itself; when reading, its
        /// case-insensitive match lets a "positions" key fill it.
        /// </summary>
        public ReadOnlyCollection<PurchaseCartPosition> Positions { get; set; }

        [JsonProperty(PropertyName = "total_discount_points_max")]
        public int TotalDiscountPointsMax { get; set; }
        #endregion        
    }
}
