// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.Data.Brd
{
    /// <summary>
    /// A client (guest) of the restaurant's base.
    /// </summary>
    public interface IClient
    {
        Guid Id { get; }

        string Name { get; }

        string CardNumber { get; }

        IReadOnlyList<IClientPhone> Phones { get; }

        IReadOnlyList<IClientEmail> Emails { get; }
    }

    public interface IClientPhone
    {
        bool IsMain { get; }

        string Value { get; }
    }

    public interface IClientEmail
    {
        string Value { get; }
    }

    /// <summary>
    /// A phone given to <see cref="IOperationService.CreateClient"/>.
    /// </summary>
    public class PhoneDto
    {
        public bool IsMain { get; set; }

        public string PhoneValue { get; set; }
    }

    /// <summary>
    /// An e-mail given to <see cref="IOperationService.ChangeClientEmails"/>.
    /// </summary>
    public class EmailDto
    {
        public bool IsMain { get; set; }

        public string EmailValue { get; set; }
    }
}
