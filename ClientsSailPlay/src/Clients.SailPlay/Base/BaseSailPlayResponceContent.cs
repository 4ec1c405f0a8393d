/*
 * Common SailPlay response envelope: a status parsed into ResponceStatus plus a message text.
 */
namespace Clients.SailPlay.Base;

using Enums;
using Newtonsoft.Json;

public class BaseSailPlayResponceContent
{
    [JsonProperty("status")]
    public ResponceStatus Status { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }
}
