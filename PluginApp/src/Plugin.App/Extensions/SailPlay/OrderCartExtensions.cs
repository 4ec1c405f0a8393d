/*
 * Turns order items into SailPlay Product entries with integer Ids built from the items' Guids.
 * GetProducts flattens each root item with its modifiers, and GetCart keys the result by Id.
 * Modifiers and compound components point to their parent through ParentPositionNum, which repeats
 * the parent's computed Id. This keeps the hierarchy in a flat list.
 */
using Clients.SailPlay.Extensions;
using Clients.SailPlay.Models;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.App.Extensions.SailPlay
{
    public static class OrderCartExtensions
    {
        public static Dictionary<int, Product> GetCart(this IEnumerable<IOrderRootItem> orderRootItems)
        {
            // Deleted items are skipped. The dictionary value copies every field except Id, which
            // becomes the key. ToDictionary throws ArgumentException if two products get the same
            // Id.
            return orderRootItems.Where(item => !item.Deleted).GetProducts().ToDictionary(item => item.Id, item => new Product
            {
                Sku = item.Sku,
                Name = item.Name,
                Quantity = item.Quantity,
                Price = item.Price,
                IsModifer = item.IsModifer,
                ParentPositionNum = item.ParentPositionNum
            });
        }
        /// <summary>
        /// Root items that are not product, service or compound items add nothing. ToArray builds
        /// the list once, so later enumeration does not repeat the conversion.
        /// </summary>
        public static IEnumerable<Product> GetProducts(this IEnumerable<IOrderRootItem> orderRootItems)
        {
            return orderRootItems.SelectMany((item) => {
                var result = new List<Product>();
                // A product item adds itself, then one entry for each assigned modifier. Each
                // modifier's Id combines the parent's Guid with its own, and its ParentPositionNum
                // is the product's Id.
                if (item is IOrderProductItem productItem)
                {
                    result.Add(new Product
                    {
                        Id = productItem.GetSailPlayId(),
                        Name = productItem.Product?.Name,
                        Sku = productItem.Product?.Number,
                        Quantity = productItem.Amount,
                        Price = productItem.ResultSum
                    });
                    productItem.AssignedModifiers?.ToList().ForEach(modifier =>
                    {
                        result.Add(new Product
                        {
                            Id = modifier.GetSailPlayId(productItem.Id),
                            Name = modifier.Product?.Name,
                            Sku = modifier.Product?.Number,
                            Quantity = modifier.Amount,
                            Price = modifier.ResultSum,
                            IsModifer = true,
                            ParentPositionNum = productItem.GetSailPlayId()
                        });
                    });
                }
                else if (item is IOrderServiceItem serviceItem)
                {
                    // Service items always count as quantity 1 and take their price from
                    // ResultSum.
                    result.Add(new Product
                    {
                        Id = serviceItem.GetSailPlayId(),
                        Name = serviceItem.Service?.Name,
                        Sku = serviceItem.Service?.Number,
                        Quantity = 1,
                        Price = serviceItem.ResultSum
                    });
                }
                else if (item is IOrderCompoundItem orderCompoundItem)
                {
                    // Each compound component uses the compound's Amount as its quantity, combines
                    // the compound's Guid with its own for its Id, and uses the compound's Id as
                    // its parent.
                    if(orderCompoundItem.PrimaryComponent != null) 
                    {
                        result.Add(new Product
                        {
                            Id = orderCompoundItem.PrimaryComponent.GetSailPlayId(orderCompoundItem.Id),
                            Name = orderCompoundItem.PrimaryComponent.Product?.Name,
                            Sku = orderCompoundItem.PrimaryComponent.Product?.Number,
                            Quantity = orderCompoundItem.Amount,
                            Price = orderCompoundItem.PrimaryComponent.ResultSum,
                            IsModifer = false,
                            ParentPositionNum = orderCompoundItem.GetSailPlayId()
                        });
                        // Component modifiers use the component's computed Id as their
                        // ParentPositionNum, not the compound's Id.
                        orderCompoundItem.PrimaryComponent.Modifiers?.ToList().ForEach(modifier =>
                        {
                            result.Add(new Product
                            {
                                Id = modifier.GetSailPlayId(orderCompoundItem.Id),
                                Name = modifier.Product?.Name,
                                Sku = modifier.Product?.Number,
                                Quantity = modifier.Amount,
                                Price = modifier.ResultSum,
                                IsModifer = true,
                                ParentPositionNum = orderCompoundItem.PrimaryComponent.GetSailPlayId(orderCompoundItem.Id)
                            });
                        });
                    }
                    if(orderCompoundItem.SecondaryComponent != null)
                    {
                        result.Add(new Product
                        {
                            Id = orderCompoundItem.SecondaryComponent.GetSailPlayId(orderCompoundItem.Id),
                            Name = orderCompoundItem.SecondaryComponent.Product?.Name,
                            Sku = orderCompoundItem.SecondaryComponent.Product?.Number,
                            Quantity = orderCompoundItem.Amount,
                            Price = orderCompoundItem.SecondaryComponent.ResultSum,
                            IsModifer = false,
                            ParentPositionNum = orderCompoundItem.GetSailPlayId()
                        });
                        orderCompoundItem.SecondaryComponent.Modifiers?.ToList().ForEach(modifier =>
                        {
                            result.Add(new Product
                            {
                                Id = modifier.GetSailPlayId(orderCompoundItem.Id),
                                Name = modifier.Product?.Name,
                                Sku = modifier.Product?.Number,
                                Quantity = modifier.Amount,
                                Price = modifier.ResultSum,
                                IsModifer = true,
                                ParentPositionNum = orderCompoundItem.SecondaryComponent.GetSailPlayId(orderCompoundItem.Id)
                            });
                        });
                    }

                    // Common modifiers belong to the compound itself, so their ParentPositionNum
                    // is the compound's Id.
                    orderCompoundItem.CommonModifiers?.ToList().ForEach(modifier =>
                    {
                        result.Add(new Product
                        {
                            Id = modifier.GetSailPlayId(orderCompoundItem.Id),
                            Name = modifier.Product?.Name,
                            Sku = modifier.Product?.Number,
                            Quantity = modifier.Amount,
                            Price = modifier.ResultSum,
                            IsModifer = true,
                            ParentPositionNum = orderCompoundItem.GetSailPlayId()
                        });
                    });
                }

                return result;
            }).ToArray();
        }
        /// <summary>
        /// Product and service Ids are the plain ToInt32 value, so they can be negative. Compound
        /// Ids pass through Math.Abs.
        /// </summary>
        public static int GetSailPlayId(this IOrderProductItem item)
        {
            return item.Id.ToInt32();
        }
        public static int GetSailPlayId(this IOrderServiceItem item)
        {
            return item.Id.ToInt32();
        }
        public static int GetSailPlayId(this IOrderCompoundItem item)
        {
            return Math.Abs(item.Id.ToInt32());
        }
        public static int GetSailPlayId(this IOrderCompoundItemComponent componentItem, Guid compoundItemId)
        {
            // The two ints are added before Math.Abs, so the Id depends on both the parent Guid
            // and this item's Guid. Math.Abs throws OverflowException if the sum equals
            // int.MinValue.
            return Math.Abs(compoundItemId.ToInt32() + componentItem.Id.ToInt32());
        }
        public static int GetSailPlayId(this IOrderModifierItem modifierItem, Guid parentItemId)
        {
            return Math.Abs(parentItemId.ToInt32() + modifierItem.Id.ToInt32());
        }
    }
}
