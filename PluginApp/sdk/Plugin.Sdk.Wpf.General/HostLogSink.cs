using System.IO;
using Resto.Front.Api;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Plugin.Sdk
{
    /// <summary>
    /// Отправляет события логгера плагина в лог iiko (<see cref="HostContext.Log"/>): сообщение (строки без кавычек)
    /// и исключение, если оно есть
    /// </summary>
    internal sealed class HostLogSink : ILogEventSink
    {
        /// <summary>
        /// ":lj" writes string values without quotes and other values as JSON.
        /// </summary>
        private static readonly ITextFormatter Formatter = new MessageTemplateTextFormatter("{Message:lj}{NewLine}{Exception}");

        /// <inheritdoc />
        public void Emit(LogEvent logEvent)
        {
            var log = HostContext.Log;
            // Events logged before the host sets its log are dropped.
            if (log == null)
            {
                return;
            }

            var writer = new StringWriter();
            Formatter.Format(logEvent, writer);
            // TrimEnd removes the trailing newline left when the event has no exception.
            var message = writer.ToString().TrimEnd();

            switch (logEvent.Level)
            {
                case LogEventLevel.Verbose:
                case LogEventLevel.Debug:
                    log.Debug(message);
                    break;
                case LogEventLevel.Information:
                    log.Info(message);
                    break;
                case LogEventLevel.Warning:
                    log.Warn(message);
                    break;
                // Error and Fatal both go to Error.
                default:
                    log.Error(message);
                    break;
            }
        }
    }
}
