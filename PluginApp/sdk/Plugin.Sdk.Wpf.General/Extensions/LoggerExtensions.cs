namespace Plugin.Sdk.Extensions
{
    /// <summary>
    /// Логгер
    /// </summary>
    public static class LoggerExtensions
    {
        /// <summary>
        /// Имя свойства события, которое не отправляется в трекер ошибок
        /// </summary>
        public const string WithoutSentryProperty = "WithoutSentry";

        /// <summary>
        /// Логгер, события которого не отправляются в трекер ошибок (Sentry), только в лог
        /// </summary>
        public static ILogger WithoutSentry(this ILogger logger)
        {
            // Every event from the returned logger carries WithoutSentry = true, so a sink can
            // skip it by this property name.
            return logger.ForContext(WithoutSentryProperty, true);
        }
    }
}
