/*
 * Holds the purchase record from a purchase response: order number, completion flag and date,
 * purchase date, price, points change, store department, user, public key and clerk pin.
 */
using System;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class PurchaseData : BaseSailPlayModel
    {
        #region Basic

        [JsonProperty(PropertyName = "is_completed")]
        public bool IsCompleted { get; set; }

        [JsonProperty(PropertyName = "store_department_id")]
        public string StoreDepartmentId { get; set; }

        /// <summary>
        /// CompletedDate is nullable and stays null when its key is missing or null; PurchaseDate
        /// is not nullable and falls back to default(DateTimeOffset).
        /// </summary>
        [JsonProperty(PropertyName = "completed_date")]
        public DateTimeOffset? CompletedDate { get; set; }

        [JsonProperty(PropertyName = "order_num")]
        public string OrderNum { get; set; }

        [JsonProperty(PropertyName = "points_delta")]
        public decimal PointsDelta { get; set; }

        [JsonProperty(PropertyName = "public_key")]
        public string PublicKey { get; set; }

        [JsonProperty(PropertyName = "user_id")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "purchase_date")]
        public DateTimeOffset PurchaseDate { get; set; }

        [JsonProperty(PropertyName = "clerk_pin")]
        public string ClerkPin { get; set; }

        [JsonProperty(PropertyName = "price")]
        public decimal Price { get; set; }
        #endregion
    }
}
