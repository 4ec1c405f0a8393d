/*
 * One tag or category entry from the category and tag list responses, carrying Id and ParentId
 * strings, flags for category, deletable, system and having children, and a kind, name and color.
 */
using Clients.SailPlay.Base;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class TagCategory
    {
        #region Basic
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "parent_id")]
        public string ParentId { get; set; }

        [JsonProperty(PropertyName = "is_category")]
        public bool IsCategory { get; set; }

        [JsonProperty(PropertyName = "kind")]
        public string Kind { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "is_deletable")]
        public bool IsDeletable { get; set; }

        /// <summary>
        /// HasChildren is taken as sent; nothing here counts child entries.
        /// </summary>
        [JsonProperty(PropertyName = "has_children")]
        public bool HasChildren { get; set; }

        [JsonProperty(PropertyName = "category_color")]
        public string CategoryColor { get; set; }

        [JsonProperty(PropertyName = "is_system")]
        public bool IsSystem { get; set; }
        #endregion
    }
}
