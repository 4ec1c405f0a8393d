// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// A user of the front (cashier, waiter...).
    /// </summary>
    public interface IUser
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Whose name a change is made in (<see cref="IOperationService.GetCredentials"/>).
    /// </summary>
    public interface ICredentials
    {
    }
}
