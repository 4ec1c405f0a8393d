namespace Clients.General.Enums
{
    /// <summary>
    /// How the response content is written to the log.
    /// </summary>
    public enum HandlingType
    {
        /// <summary>
        /// The content is written as it is.
        /// </summary>
        Full,

        /// <summary>
        /// Only the fact that the content was received, with its length, is written.
        /// </summary>
        Wrote
    }
}
