// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api.Data.Organization
{
    public interface IRestaurant
    {
        string Name { get; }
    }

    public interface ITerminalsGroup
    {
        string Name { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }

        string Name { get; }
    }

    /// <summary>
    /// Where a payment is taken.
    /// </summary>
    public interface IPointOfSale
    {
    }
}
