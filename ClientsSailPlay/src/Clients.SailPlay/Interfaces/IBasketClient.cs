/*
 * Contract for registering catalog categories and products by SKU, where the parent or category
 * SKU may be null.
 */
namespace Clients.SailPlay.Interfaces;

using RestSharp;

public interface IBasketClient
{
    RestResponse AddCategory(string name, string sku, string parentSku = null);
    RestResponse AddProduct(string name, string sku, string categorySku = null);
    RestResponse EditProduct(string name, string sku, string categorySku = null);
}
