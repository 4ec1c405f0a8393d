/*
 * Order attributes sent to SailPlay, serialized by Newtonsoft.Json under the snake_case names
 * given in the JsonProperty attributes.
 */
using System;
using Newtonsoft.Json;

namespace Plugin.App.Services.SailPlay
{
    /// <summary>
    /// Атрибуты заказа, передаваемые в SailPlay
    /// </summary>
    public class OrderAttributes
    {
        #region Basic

        [JsonProperty(PropertyName = "payment_method")]
        public String PaymentMethod { get; set; }

        [JsonProperty(PropertyName = "delivery_type")]
        public String DeliveryType { get; set; }

        [JsonProperty(PropertyName = "open_date_time")]
        public DateTime OpenDateTime { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore drops the property from the JSON when it is null, so
        /// close_date_time is absent rather than null until a value is set.
        /// </summary>
        [JsonProperty(PropertyName = "close_date_time", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CloseDateTime { get; set; }

        /// <summary>
        /// No NullValueHandling is set here, so the serializer's settings decide. By default a null
        /// Guid is written as null instead of being omitted, and waiter_id behaves the same way.
        /// </summary>
        [JsonProperty(PropertyName = "cashier_id")]
        public Guid? CashierId { get; set; }

        [JsonProperty(PropertyName = "waiter_id")]
        public Guid? WaiterId { get; set; }

        [JsonProperty(PropertyName = "source", NullValueHandling = NullValueHandling.Ignore)]
        public String Source { get; set; }

        /// <summary>
        /// Non-nullable Boolean, so it is always written, as false when never set; not_discount and
        /// is_order_split work the same way.
        /// </summary>
        [JsonProperty(PropertyName = "write_off")]
        public Boolean WriteOff { get; set; }

        [JsonProperty(PropertyName = "not_discount")]
        public Boolean NotDiscount { get; set; }

        /// <summary>
        /// Both external discount fields are omitted when null, so in the JSON a zero discount
        /// stays distinct from no discount.
        /// </summary>
        [JsonProperty(PropertyName = "external_discount", NullValueHandling = NullValueHandling.Ignore)]
        public Decimal? ExternalDiscount { get; set; }

        [JsonProperty(PropertyName = "external_discount_payment", NullValueHandling = NullValueHandling.Ignore)]
        public Decimal? ExternalDiscountPayment { get; set; }

        [JsonProperty(PropertyName = "plugin_version", NullValueHandling = NullValueHandling.Ignore)]
        public String PluginVersion { get; set; }

        [JsonProperty(PropertyName = "order_status")]
        public String OrderStatus { get; set; }

        [JsonProperty(PropertyName = "restaurant_name", NullValueHandling = NullValueHandling.Ignore)]
        public String RestaurantName { get; set; }

        [JsonProperty(PropertyName = "terminal_group_name", NullValueHandling = NullValueHandling.Ignore)]
        public String TerminalGroupName { get; set; }

        [JsonProperty(PropertyName = "terminal_name", NullValueHandling = NullValueHandling.Ignore)]
        public String TerminalName { get; set; }

        [JsonProperty(PropertyName = "is_order_split")]
        public Boolean IsOrderSplit { get; set; }

        /// <summary>
        /// A single string rather than a JSON array, and omitted when null.
        /// </summary>
        [JsonProperty(PropertyName = "child_orders", NullValueHandling = NullValueHandling.Ignore)]
        public String ChildOrders { get; set; }

        /// <summary>
        /// Nullable, so it has three states: true, false, or left out of the JSON when null.
        /// </summary>
        [JsonProperty(PropertyName = "check_in_by_hand", NullValueHandling = NullValueHandling.Ignore)]
        public Boolean? CheckInByHand { get; set; }
        #endregion
    }
}
