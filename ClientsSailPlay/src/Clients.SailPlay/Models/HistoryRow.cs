/*
 * One entry of a user's history as read from JSON, held in UserData.History: the action and its
 * date, a completion flag, order number, price, point changes and store department.
 */
using System;
using Newtonsoft.Json;
using Clients.SailPlay.Base;

namespace Clients.SailPlay.Models
{
    public class HistoryRow : BaseSailPlayModel
    {
        #region Basic
        [JsonProperty(PropertyName = "action")]
        public String Action { get; set; }

        [JsonProperty(PropertyName = "action_date")]
        public DateTimeOffset ActionDate { get; set; }

        [JsonProperty(PropertyName = "is_completed")]
        public Boolean IsCompleted { get; set; }

        [JsonProperty(PropertyName = "points_delta")]
        public Int32 PointsDelta { get; set; }

        [JsonProperty(PropertyName = "order_num")]
        public String OrderNum { get; set; }

        [JsonProperty(PropertyName = "price")]
        public Decimal Price { get; set; }

        [JsonProperty(PropertyName = "debited_points_delta")]
        public Int32 DebitedPointsDelta { get; set; }

        /// <summary>
        /// StoreDepartmentId is Int32 here but a string in PurchaseData and AddTagsParams, so the
        /// same JSON key maps to different types across models.
        /// </summary>
        [JsonProperty(PropertyName = "store_department_id")]
        public Int32 StoreDepartmentId { get; set; }
        #endregion
    }
}
