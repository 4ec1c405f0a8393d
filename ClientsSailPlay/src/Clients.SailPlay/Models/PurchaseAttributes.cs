/*
 * Carries extra purchase attributes for serialization: payment and delivery types, open and close
 * times, cashier and waiter Guids, the points held before the purchase, and several optional
 * string flags.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class PurchaseAttributes
    {
        #region Basic

        [JsonProperty(PropertyName = "payment_type")]
        public String PaymentType { get; set; }

        [JsonProperty(PropertyName = "delivery_type")]
        public String DeliveryType { get; set; }

        /// <summary>
        /// OpenDateTime is a non-nullable DateTime, so an unset value is written as
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "open_date_time")]
        public DateTime OpenDateTime { get; set; }

        [JsonProperty(PropertyName = "close_sate_time")]
        public DateTime? CloseDateTime { get; set; }

        [JsonProperty(PropertyName = "cashier_id")]
        public Guid? CashierId { get; set; }

        [JsonProperty(PropertyName = "waiter_id")]
        public Guid? WaiterId { get; set; }

        [JsonProperty(PropertyName = "before_total_points")]
        public Int32? BeforeTotalPoints { get; set; }

        /// <summary>
        /// The five string attributes from here down use NullValueHandling.Ignore, so a null leaves
        /// the key out; the nullable fields above have no such setting and are written as null.
        /// </summary>
        [JsonProperty(PropertyName = "not_discount", NullValueHandling = NullValueHandling.Ignore)]
        public String NotDiscount { get; set; }

        [JsonProperty(PropertyName = "timeout", NullValueHandling = NullValueHandling.Ignore)]
        public String Timeout { get; set; }

        [JsonProperty(PropertyName = "premium", NullValueHandling = NullValueHandling.Ignore)]
        public String Premium { get; set; }

        [JsonProperty(PropertyName = "source", NullValueHandling = NullValueHandling.Ignore)]
        public String Source { get; set; }

        [JsonProperty(PropertyName = "discount_deleted", NullValueHandling = NullValueHandling.Ignore)]
        public String DiscountDeleted { get; set; }
        #endregion
    }
}
