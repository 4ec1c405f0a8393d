/*
 * Describes one cart position as read from JSON: its number, its category and product SKUs,
 * employee, quantity, original and new price, discount-point limit, and points figures.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class PurchaseCartPosition
    {
        [JsonProperty(PropertyName = "positions_count")]
        public int PositionsCount { get; set; }

        [JsonProperty(PropertyName = "category")]
        public PositionCategory Category { get; set; }

        [JsonProperty(PropertyName = "product")]
        public PositionProduct Product { get; set; }

        [JsonProperty(PropertyName = "employee_id")]
        public String EmployeeId { get; set; }

        [JsonProperty(PropertyName = "discount_points_max")]
        public decimal DiscountPointsMax { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }

        [JsonProperty(PropertyName = "new_price")]
        public decimal NewPrice { get; set; }

        [JsonProperty(PropertyName = "num")]
        public int Num { get; set; }

        [JsonProperty(PropertyName = "quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty(PropertyName = "points_rate")]
        public decimal PointsRate { get; set; }

        [JsonProperty(PropertyName = "discount_points")]
        public decimal DiscountPoints { get; set; }

        [JsonProperty(PropertyName = "points")]
        public decimal Points { get; set; }
               
        /// <summary>
        /// Computed from the two prices and marked JsonIgnore, so it is neither read nor written;
        /// Price 100 and NewPrice 85 give 15, and the result turns negative when NewPrice exceeds
        /// Price.
        /// </summary>
        [JsonIgnore]
        public decimal Discount
        {
            get
            {
                return Price - NewPrice;
            }
        }
    }
}
