/*
 * Serializes one sale item: SKU, name, price, quantity and discount points are always written, and
 * min price, parent position, modifier flag and cashback flag are optional. Id and the nullable
 * int and bool fields are JsonIgnore'd, and each optional value is written through a string
 * companion property whose null handling drops the key when its source is null.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class Product
    {
        [JsonIgnore]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "sku")]
        public string Sku { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty(PropertyName = "discount_points")]
        public decimal? DiscountPoints { get; set; }

        [JsonProperty(PropertyName = "min_price", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? MinPrice { get; set; }

        [JsonIgnore]
        public int? ParentPositionNum { get; set; }

        [JsonIgnore]
        public bool? IsModifer { get; set; }

        [JsonProperty(PropertyName = "parent_position_num", NullValueHandling = NullValueHandling.Ignore)]
        public string ParentPositionNumStr => ParentPositionNum?.ToString();

        [JsonIgnore]
        public bool? MtsCashback { get; set; }

        /// <summary>
        /// bool.ToString() yields "True" or "False", so lowering it gives the strings "true" or
        /// "false"; a null MtsCashback leaves the key out.
        /// </summary>
        [JsonProperty(PropertyName = "mts_cashback", NullValueHandling = NullValueHandling.Ignore)]
        public string MtsCashbackStr => MtsCashback?.ToString().ToLower();

        /// <summary>
        /// true gives "1", false gives "0" and null gives null, so "is_modifer" is written only
        /// when IsModifer has a value.
        /// </summary>
        [JsonProperty(PropertyName = "is_modifer", NullValueHandling = NullValueHandling.Ignore)]
        public string IsModiferStr
        {
            get
            {
                if (IsModifer == true)
                {
                    return "1";
                }
                else if (IsModifer != null)
                {
                    return "0";
                }
                return null;
            }
        }
    }
}
