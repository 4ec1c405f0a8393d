using Resto.Front.Api.Data.Assortment;
using System;
using System.Collections.Generic;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Вспомогательные методы, для работы с продуктами
    /// </summary>
    public interface IProductService
    {
        /// <summary>
        /// Найти или добавить продукт
        /// </summary>
        IProduct GetProductByIdentifier(string identifier);

        /// <summary>
        /// Получить словарь, где ключ id продукта в sail play, а value его guid в iiko
        /// </summary>
        Dictionary<string,Guid> GetOrAddProductsDictionary();
    }
}
