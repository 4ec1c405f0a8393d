namespace Clients.SailPlay.Clients
{
    using System;
    using global::Clients.General.Extensions;
    using global::Clients.SailPlay.Base;
    using global::Clients.SailPlay.Extensions;
    using global::Clients.SailPlay.Interfaces;
    using global::Clients.SailPlay.Models;
    using LazyCache;
    using RestSharp;
    using Serilog;

    /// <summary>
    /// Registers basket categories and products. Each method sends a GET with query parameters and
    /// a 20-second timeout, and hands exceptions back inside a RestResponse with ErrorException and
    /// ErrorMessage set instead of throwing them.
    /// </summary>
    public class BasketClient : BaseClient, IBasketClient
    {
        /// <summary>
        /// The URL path to add a new category.
        /// </summary>
        private const string UriPathForAddCategories = "api/v2/basket/categories/add";

        /// <summary>
        /// The URL path to add a new product.
        /// </summary>
        private const string UriPathForAddProducts = "api/v2/basket/products/add";

        /// <summary>
        /// The URL path to change the characteristics of a product.
        /// </summary>
        private const string UriPathForEditProducts = "api/v2/basket/products/edit";

        /// <summary>
        /// Constructor.
        /// </summary>
        public BasketClient(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger, IAppCache appCache)
            : base(loginClient, sailPlayConfig, logger, appCache)
        {
        }

        #region Methods

        /// <summary>
        /// Adding a new category.
        /// </summary>
        /// <param name="name">Category name.</param>
        /// <param name="sku">SKU of the product category.</param>
        /// <param name="parentSku">SKU code of the parent category.</param>
        /// <returns>Information on the created category or NULL.</returns>
        public RestResponse AddCategory(string name, string sku, string parentSku = null)
        {
            try
            {
                // Optional parameters go through AddParameterIfNotNull, so when parentSku is null
                // no parent_sku parameter is meant to appear in the query.
                var request = new RestRequest
                {
                    Resource = UriPathForAddCategories,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("parent_sku", parentSku);

                // The 20000 ms request timeout applies to this call in place of the client-wide
                // default.
                return RestClient.Execute(request, Logger);
            }
            catch (Exception exception)
            {
                // Logging here and returning a response gives callers one contract for both HTTP
                // and local failures: check ErrorException rather than catch.
                Logger.Error(exception, "{ErrorMessage}", exception.Message);
                return new RestResponse { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Adding a new product.
        /// </summary>
        /// <param name="name">Product name.</param>
        /// <param name="sku">SKU of the product.</param>
        /// <param name="categorySku">SKU for the product category.</param>
        /// <returns>Information about the created product or NULL.</returns>
        public RestResponse AddProduct(string name, string sku, string categorySku = null)
        {
            try
            {
                // Same shape as AddCategory, but the parent link is sent as category_sku.
                var request = new RestRequest
                {
                    Resource = UriPathForAddProducts,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("category_sku", categorySku);

                return RestClient.Execute(request, Logger);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{ErrorMessage}", exception.Message);
                return new RestResponse { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        /// <summary>
        /// Changing the characteristics of a product.
        /// </summary>
        /// <param name="name">Product name.</param>
        /// <param name="sku">SKU of the product.</param>
        /// <param name="categorySku">SKU for the product category.</param>
        /// <returns>Information about the modified product or NULL.</returns>
        public RestResponse EditProduct(string name, string sku, string categorySku = null)
        {
            try
            {
                // Sends exactly the same parameters as AddProduct; only the path differs.
                var request = new RestRequest
                {
                    Resource = UriPathForEditProducts,
                    Method = Method.Get,
                    Timeout = (int)TimeSpan.FromSeconds(20).TotalMilliseconds
                }
                    .AddParameterIfNotNull("name", name)
                    .AddParameterIfNotNull("sku", sku)
                    .AddParameterIfNotNull("category_sku", categorySku);

                return RestClient.Execute(request, Logger);
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{ErrorMessage}", exception.Message);
                return new RestResponse { ErrorException = exception, ErrorMessage = exception.Message };
            }
        }

        #endregion
    }
}
