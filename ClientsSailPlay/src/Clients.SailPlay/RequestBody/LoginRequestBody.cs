/*
 * Holds login credentials and can render them either as JSON through its attributes or as a
 * form-style string through ToString.
 */
using System;
using Newtonsoft.Json;

namespace Clients.SailPlay.RequestBody
{
    public class LoginRequestBody
    {
        #region Basic
        [JsonProperty(PropertyName = "store_department_id")]
        public String StoreDepartmentId { get; set; }

        [JsonProperty(PropertyName = "store_department_key")]
        public String StoreDepartmentKey { get; set; }

        [JsonProperty(PropertyName = "pin_code")]
        public String PinCode { get; set; }
        #endregion

        #region Overrides 
        public override string ToString()
        {
            // Values are interpolated as they stand, and a null becomes empty; for example ("7",
            // "abc", "42") gives store_department_id=7&store_department_key=abc&pin_code=42.
            return $"store_department_id={StoreDepartmentId}&store_department_key={StoreDepartmentKey}&pin_code={PinCode}";
        }
        #endregion
        #region Constructor
        public LoginRequestBody(String storeDepartmentId, String storeDepartmentKey, String pinCode)
        {
            StoreDepartmentId = storeDepartmentId;
            StoreDepartmentKey = storeDepartmentKey;
            PinCode = pinCode;
        }
        #endregion
    }
}
