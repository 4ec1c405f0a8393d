namespace Clients.General.Settings
{
    using global::Clients.General.Enums;

    /// <summary>
    /// Settings of request and response logging.
    /// </summary>
    public class LoggingSettings
    {
        /// <summary>
        /// What is written to the log.
        /// </summary>
        public LoggingType LoggingFormat { get; set; } = LoggingType.Full;

        /// <summary>
        /// How the response content is written.
        /// </summary>
        public HandlingType ContentHandling { get; set; } = HandlingType.Full;
    }
}
