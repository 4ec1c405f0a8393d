/*
 * Holds a typed attribute read from JSON: a type string under "type" and its read-only list of
 * string values under "vals".
 */
using System;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Clients.SailPlay.Models
{
    public class Attribute
    {
        [JsonProperty(PropertyName = "vals")]
        public ReadOnlyCollection<string> Vals { get; set; }

        [JsonProperty(PropertyName = "type")]
        public String Type { get; set; }
    }
}
