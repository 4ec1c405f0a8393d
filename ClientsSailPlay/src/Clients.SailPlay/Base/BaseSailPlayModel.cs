/*
 * Base shape for SailPlay entities, mapping JSON "id" and "name" to strings.
 */
namespace Clients.SailPlay.Base;

using Newtonsoft.Json;

public class BaseSailPlayModel
{
    [JsonProperty("id")]
    public string Id { get; set; }
    
    [JsonProperty("name")]
    public string Name { get; set; }
}
