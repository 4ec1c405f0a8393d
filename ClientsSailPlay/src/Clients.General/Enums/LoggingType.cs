namespace Clients.General.Enums
{
    /// <summary>
    /// What of a request and its response is written to the log.
    /// </summary>
    public enum LoggingType
    {
        /// <summary>
        /// The request (method, resource, parameters) and the response (status, content).
        /// </summary>
        Full,

        /// <summary>
        /// The resource and the response content only.
        /// </summary>
        Content
    }
}
