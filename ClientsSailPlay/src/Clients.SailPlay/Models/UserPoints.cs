/*
 * Holds a user's point balance, with the total as a decimal and confirmed, unconfirmed, spent and
 * spent-extra as Int32 counts; each value is taken as sent and none is derived here.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class UserPoints
    {
        #region Basic
        [JsonProperty(PropertyName = "spent_extra")]
        public Int32 SpentExtra { get; set; }

        [JsonProperty(PropertyName = "confirmed")]
        public Int32 Confirmed { get; set; }

        [JsonProperty(PropertyName = "total")]
        public Decimal Total { get; set; }

        [JsonProperty(PropertyName = "spent")]
        public Int32 Spent { get; set; }

        [JsonProperty(PropertyName = "unconfirmed")]
        public Int32 Unconfirmed { get; set; }
        #endregion
    }
}
