/*
 * Holds a "value" of any JSON shape, typed as object.
 */
using Clients.SailPlay.Base;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class UserAttribute
    {
        [JsonProperty(PropertyName = "value")]
        public object Value { get; set; }
    }
}
