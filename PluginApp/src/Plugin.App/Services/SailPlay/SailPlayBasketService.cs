/*
 * Sends the assortment to the basket client, with product groups as categories and active products
 * as products, each tagged with its parent's number. SendNomenclature holds a lock on the instance
 * while it runs two passes. The first pass takes the root groups in parallel and walks each
 * subtree depth-first. The second pass sends active products that have no parent group. When
 * adding a product returns a response containing "already exist", the product is edited with the
 * same fields instead.
 */
namespace Plugin.App.Services.SailPlay
{
    #region using directives

    using Clients.SailPlay.Interfaces;
    using Interfaces;
    using System.Linq;
    using System.Threading.Tasks;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;

    #endregion

    public sealed class SailPlayBasketService : ISailPlayBasketService
    {
        private readonly IOperationService _operationService;
        private readonly IBasketClient _basketClient;

        public SailPlayBasketService(IOperationService operationService, IBasketClient basketClient)
        {
            _operationService = operationService;
            _basketClient = basketClient;
        }

        public void SendNomenclature()
        {
            // Locking on the instance stops two SendNomenclature calls on this object from running
            // their passes at the same time.
            lock (this)
            {
                SendProductGroups();
                SendUngroupedProducts();
            }
        }

        private void SendProductGroups()
        {
            // Roots are the groups with no parent. Parallel.ForEach sends each root's subtree on
            // its own worker, so the order across subtrees is not fixed.
            var roots = _operationService.GetProductGroups().Where(item => item.TryGetParent() == null);
            Parallel.ForEach(roots, RecursiveSendProductGroup);
        }

        private void SendUngroupedProducts()
        {
            var ungroupedProducts = _operationService.GetAllProducts().Where(item => item.IsActive)
                .Where(item => item.TryGetParent() == null);
            Parallel.ForEach(ungroupedProducts, SendProduct);
        }

        private void RecursiveSendProductGroup(IProductGroup parent)
        {
            // A category is added before its child products and child groups, so within one
            // subtree a child's parent number always names a category that was already sent.
            _basketClient.AddCategory(parent.Name, parent.Number, parent.TryGetParent()?.Number);

            // A null child list is skipped, and inactive products are filtered out here as in the
            // ungrouped pass.
            var childProducts = parent.TryGetChildProducts()?.Where(item => item.IsActive).ToList();
            childProducts?.ForEach(SendProduct);

            var childGroups = parent.TryGetChildGroups();
            childGroups?.ToList().ForEach(RecursiveSendProductGroup);
        }

        private void SendProduct(IProduct product)
        {
            var result = _basketClient.AddProduct(product.Name, product.Number, product.TryGetParent()?.Number);
            // A duplicate is detected only by matching text in the response body.
            if (result.Content.Contains("already exist"))
                _basketClient.EditProduct(product.Name, product.Number, product.TryGetParent()?.Number);
        }
    }
}
