/*
 * Keeps values in memory for each pair of key and order id in one ConcurrentDictionary that calls
 * from several threads can share, and never removes entries.
 */
using System;
using System.Collections.Concurrent;
using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
    /// <inheritdoc />
    internal sealed class LocalCacheService : ILocalCacheService
    {
        private readonly ConcurrentDictionary<(string Key, Guid OrderId), object> _values =
            new ConcurrentDictionary<(string Key, Guid OrderId), object>();

        /// <inheritdoc />
        public void Insert<T>(string key, T value, Guid orderId)
        {
            // The indexer overwrites any earlier value stored for the same key and order.
            _values[(key, orderId)] = value;
        }

        /// <inheritdoc />
        public T Get<T>(string key, Guid orderId)
        {
            // A missing entry and a value stored as another type both give default:
            // Insert<int>("n", 5, id) followed by Get<string>("n", id) returns null.
            return _values.TryGetValue((key, orderId), out var value) && value is T result ? result : default;
        }
    }
}
