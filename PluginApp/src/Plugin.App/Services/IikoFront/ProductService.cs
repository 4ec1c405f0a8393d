/*
 * Looks up iiko products by their article number. A dictionary from number to product Id is built
 * once from all products and kept in the app cache. Each lookup maps the number to an Id, then
 * asks the operation service for the product with that Id.
 */
namespace Plugin.App.Services.IikoFront
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LazyCache;
    using Plugin.App.Interfaces;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;

    /// <inheritdoc />
    public sealed class ProductService : IProductService
    {
        /// <summary>
        /// Key of the cache entry, so every instance using the same IAppCache shares one
        /// dictionary.
        /// </summary>
        private const string ProductsCacheKey = "ProductService products";
        private readonly IOperationService _operationService;
        private readonly IAppCache _appCache;

        public ProductService(IOperationService operationService, IAppCache appCache)
        {
            _operationService = operationService;
            _appCache = appCache;
        }

        /// <inheritdoc />
        public IProduct GetProductByIdentifier(string identifier)
        {
            // A null or empty identifier returns null before the cache is touched, and a number
            // missing from the dictionary also gives null.
            if (string.IsNullOrEmpty(identifier)
                || !GetOrAddProductsDictionary().TryGetValue(identifier, out var productId))
            {
                return null;
            }

            return _operationService.GetProductById(productId);
        }

        /// <inheritdoc />
        public Dictionary<string, Guid> GetOrAddProductsDictionary()
        {
            // Products without a number are skipped. When several products share a number, the
            // first in GetAllProducts order wins: two products numbered "100" map to the Id of the
            // first.
            return _appCache.GetOrAdd(ProductsCacheKey, () => _operationService.GetAllProducts()
                .Where(item => !string.IsNullOrEmpty(item.Number))
                .GroupBy(item => item.Number)
                .ToDictionary(group => group.Key, group => group.First().Id));
        }
    }
}
