namespace Clients.SailPlay.Extensions
{
    using System;

    public static class GuidExtensions
    {
        /// <summary>
        /// Get the "hash" value, consisting of the values that make up the UUID.
        /// </summary>
        /// <param name="value">The UUID value.</param>
        /// <returns>The hash value of the UUID.</returns>
        public static int ToInt32(this Guid value)
        {
            // Equal Guids give equal results, but different Guids can collide, so this is not a
            // unique key.
            return Math.Abs(value.GetHashCode());
        }
    }
}
