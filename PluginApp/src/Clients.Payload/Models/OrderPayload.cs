/*
 * Serialized shape of an order for the payload client: store department, terminal, component, both
 * order ids, and order details keyed by CalcParam values.
 */
using Clients.SailPlay.Params;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Clients.Payload.Models
{
    public class OrderPayload
    {
        [JsonProperty("store_department_id")]
        public string StoreDepartmentId { get; set; }

        [JsonProperty("terminal_id")]
        public Guid TerminalId { get; set; }

        [JsonProperty("component_key")]
        public string ComponentKey { get; set; }

        [JsonProperty("iiko_order_id")]
        public Guid OrderId { get; set; }

        [JsonProperty("sailpaly_order_id")]
        public string OrderIdSailPlay { get; set; }

        /// <summary>
        /// Newtonsoft writes dictionary keys as strings, so each CalcParam key becomes a JSON
        /// property name.
        /// </summary>
        [JsonProperty("order_info")]
        public Dictionary<CalcParam, object> OrderInfo { get; set; }
    }
}
