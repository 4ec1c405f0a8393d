/*
 * Pairs a Guid SKU with a decimal price and carries no JSON attributes.
 */
using System;

namespace Clients.SailPlay.Models
{
    public sealed class Gift
    {
        public Guid Sku { get; set; }

        public decimal Price { get; set; }
    }
}
