/*
 * Response status parsed from JSON strings; the EnumMember values map "ok" to Ok and "error" to
 * Error.
 */
namespace Clients.SailPlay.Enums;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

[JsonConverter(typeof(StringEnumConverter))]
public enum ResponceStatus
{
    [EnumMember(Value = "ok")]
    Ok,
    [EnumMember(Value = "error")]
    Error
}
