/*
 * A plain data model that Newtonsoft.Json fills from a tag object, mapping each snake_case JSON
 * field to a property through JsonProperty.
 */
namespace Clients.SailPlay.Models
{
    using System;
    using Newtonsoft.Json;

    public class UserTag
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("is_category")]
        public bool? IsCategory { get; set; }

        [JsonProperty("update_date")]
        public DateTimeOffset? UpdateDate { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Not nullable: a missing create_date leaves default(DateTimeOffset), while an explicit
        /// JSON null makes Newtonsoft throw; update_date above accepts null.
        /// </summary>
        [JsonProperty("create_date")]
        public DateTimeOffset CreateDate { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// The same holds for this flag and the other plain bool fields: absent means false, and
        /// null fails deserialization.
        /// </summary>
        [JsonProperty("is_chains_event")]
        public bool IsChainsEvent { get; set; }

        [JsonProperty("sender_name")]
        public string SenderName { get; set; }

        [JsonProperty("is_campaigns_event")]
        public bool IsCampaignsEvent { get; set; }

        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        [JsonProperty("sender_templates_vars_help")]
        public string SenderTemplatesVarsHelp { get; set; }

        [JsonProperty("category_color")]
        public string CategoryColor { get; set; }

        [JsonProperty("is_future")]
        public bool IsFuture { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
