namespace Plugin.App.Models.SailPlay
{
    using System.Collections.Generic;
    using Plugin.App.Enums;

    /// <summary>
    /// Тег клиента
    /// </summary>
    public class TagModel
    {
        /// <summary>
        /// Значение тега
        /// </summary>
        public string TagValue { get; set; }

        /// <summary>
        /// Тип тега
        /// </summary>
        public TagCategoryName TagCategory { get; set; }
    }

    /// <inheritdoc />
    public class TagModelValueComparer : IEqualityComparer<TagModel>
    {
        /// <inheritdoc/>
        public bool Equals(TagModel x, TagModel y)
        {
            // Only TagValue is compared, so tags with equal values but different TagCategory count
            // as duplicates. A null x or y throws.
            return x.TagValue == y.TagValue;
        }

        /// <inheritdoc />
        public int GetHashCode(TagModel obj)
        {
            // Hashes TagValue alone to stay consistent with Equals. A null TagValue throws here.
            return obj.TagValue.GetHashCode();
        }
    }
}
