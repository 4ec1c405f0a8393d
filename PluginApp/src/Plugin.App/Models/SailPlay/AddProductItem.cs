/*
 * A plain holder with no logic of its own: a product's Id, name and price bundled with the order,
 * employee credentials, operation and view services and a ReactiveUI screen, passed around as one
 * object.
 */
namespace Plugin.App.Models.SailPlay
{
    using System;
    using Interfaces;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using ReactiveUI;

    public class AddProductItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public decimal Price { get; set; }

        public IOrder Order { get; set; }

        public ICredentials Credentials { get; set; }

        public IOperationService OperationService { get; set; }

        public IViewService ViewService { get; set; }

        public IScreen Screen { get; set; }
    }
}
