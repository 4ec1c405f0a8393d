/*
 * Serializes a cashier Guid and name and a store department id under snake_case keys.
 */
using Newtonsoft.Json;
using System;
namespace Clients.SailPlay.Params
{
    public class AddTagsParams
    {
        #region Basic
        [JsonProperty(PropertyName = "cashier_id")]
        public Guid CashierId { get; set; }

        [JsonProperty(PropertyName = "cashier_name")]
        public string CashierName { get; set; }

        [JsonProperty(PropertyName = "store_department_id")]
        public string StoreDepartmentId { get; set; }
        #endregion
    }
}
