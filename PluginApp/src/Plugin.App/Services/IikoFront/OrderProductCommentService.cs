/*
 * Keeps a special comment product in an iiko order, whose item comment carries the guest's
 * SailPlay tag values. Adding looks the product up by the article constant, joins the guest's tags
 * and creates the item and its comment in one edit session. Deleting finds that item again and
 * removes it, by a plain delete or a printed-item delete depending on its status. Both methods
 * catch every exception and only log it.
 */
namespace Plugin.App.Services.IikoFront
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Extensions.SailPlay;
    using Interfaces;
    using Plugin.App.Interfaces;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Extensions;
    using ILogger = Serilog.ILogger;

    /// <inheritdoc />
    public class OrderProductCommentService : IOrderProductCommentService
    {
        /// <summary>
        /// Article of the comment product; the add path matches it against product Sku and the
        /// delete path against Product.Number.
        /// </summary>
        private const string _artickle = "13579024680135790123";
        private readonly IProductService _productService;
        private readonly ISailPlayUserService _sailPlayUserService;
        private readonly ICredentials _credentials;
        private readonly ILogger _logger;

        public OrderProductCommentService(
            IProductService productService,
            ISailPlayUserService sailPlayUserService,
            ICredentials credentials,
            ILogger logger)
        {
            _productService = productService;
            _sailPlayUserService = sailPlayUserService;
            _credentials = credentials;
            _logger = logger;
        }

        public void AddCommentedProductToOrder(
            IOperationService operationService,
            Resto.Front.Api.Data.Orders.IOrder order,
            Clients.SailPlay.Models.UserData userData)
        {
            try
            {
                var commentProduct = _productService.GetProductByIdentifier(_artickle);

                // Nothing is added when the product is missing from the menu or the order already
                // holds it, so repeated calls add at most one such item.
                if (commentProduct == null
                    || order.Items.GetProducts().Any(item => item.Sku == _artickle))
                {
                    return;
                }

                const string delimeter = ",";
                // Tags are read by phone when the guest has one, otherwise by the SailPlay user
                // id; either lookup may return null.
                var tagValues = string.IsNullOrEmpty(userData.Phone)
                                ? _sailPlayUserService.GetTags(userData.OriginUserId)?.Select(x => x.TagValue)
                                : _sailPlayUserService.GetTagsByPhone(userData.Phone)?.Select(x => x.TagValue);

                // Tag values are joined with commas, e.g. "vip" and "vegan" give "vip,vegan"; no
                // tags leave the order untouched.
                var comment = tagValues == null ? null : string.Join(delimeter, tagValues);

                if (string.IsNullOrEmpty(comment))
                {
                    return;
                }

                // A 300-character join keeps only its first 255 characters.
                comment = comment.Length > 255 ? comment.Substring(0, 255) : comment;

                var guest = order.Guests.FirstOrDefault();

                // The item and its comment are submitted together in one edit session, so the
                // comment targets the item created in it.
                var editSession = operationService.CreateEditSession();

                var orderItem = editSession.AddOrderProductItem(1, commentProduct, order, guest);
                editSession.ChangeOrderItemComment(comment, order, orderItem);

                operationService.SubmitChanges(editSession, _credentials);
            }
            catch (Exception commentException)
            {
                _logger.Error(commentException, commentException.Message);
            }
        }

        public void DeleteCommentedProductFromOrder(
            Resto.Front.Api.Data.Orders.IOrder order,
            IOperationService operationService)
        {
            try
            {
                var commentItem = order.Items.OfType<Resto.Front.Api.Data.Orders.IOrderProductItem>().FirstOrDefault(x => x.Product?.Number == _artickle);

                if (commentItem == null || commentItem.Deleted)
                {
                    return;
                }

                // An item still in Added status is deleted directly; otherwise every item with the
                // article goes through the printed-item delete.
                if (commentItem.Status == Resto.Front.Api.Data.Orders.OrderItemStatus.Added)
                {
                    operationService.DeleteOrderItem(order, commentItem, _credentials);
                }
                else
                {
                    var itemsToDelete = new List<Resto.Front.Api.Data.Orders.IOrderRootItem>(order.Items.OfType<Resto.Front.Api.Data.Orders.IOrderRootItem>().Where(item => (item as Resto.Front.Api.Data.Orders.IOrderProductItem)?.Product?.Number == _artickle).ToList());
                    // Last throws when no active removal type has WriteoffType.None; the catch
                    // below then logs it and nothing is deleted.
                    var removalType = operationService.GetActiveRemovalTypes().Last(rt => rt.WriteoffType.Equals(Resto.Front.Api.Data.Orders.WriteoffType.None));
                    operationService.DeletePrintedOrderItems("Удаление блюда для комментария", Resto.Front.Api.Data.Orders.WriteoffOptions.Auto(removalType), order, itemsToDelete, _credentials);
                }
            }
            catch (Exception deleteException)
            {
                _logger.Error(deleteException, deleteException.Message);
            }
        }
    }
}
