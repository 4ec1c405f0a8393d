// Stand-in for iikoFront's plug-in API (Resto.Front.Api): only the members this plug-in calls.
using System;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>
    /// No entity has the id.
    /// </summary>
    public class EntityNotFoundException : Exception
    {
        public EntityNotFoundException(Guid entityId, string messageFormat, params object[] args)
            : base(string.Format(messageFormat, args))
        {
        }
    }

    /// <summary>
    /// The entity is being edited elsewhere.
    /// </summary>
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The change breaks a rule of the front.
    /// </summary>
    public class ConstraintViolationException : Exception
    {
        public ConstraintViolationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A payment processor refuses the payment action; the host shows the message.
    /// </summary>
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry)
            : base(message)
        {
            CanRetry = canRetry;
        }

        public bool CanRetry { get; }
    }
}
