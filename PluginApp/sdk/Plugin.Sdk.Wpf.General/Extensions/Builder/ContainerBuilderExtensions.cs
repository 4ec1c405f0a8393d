using Autofac;
using TerminalService.Sdk.Interfaces;
using TerminalService.Sdk.Services;

namespace Plugin.Sdk.Extensions.Builder
{
    /// <summary>
    /// Регистрации SDK в контейнере
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Регистрирует сервис терминала (терминальные задачи); при <c>ConnectionWithMq</c> точка входа подключает его при старте
        /// </summary>
        public static ContainerBuilder RegisterTerminalMonitoringComponents(this ContainerBuilder builder)
        {
            // One shared instance serves both LocalTerminalService and ITerminalService, so
            // resolving either gives the same object.
            builder.RegisterType<LocalTerminalService>()
                .AsSelf()
                .As<ITerminalService>()
                .SingleInstance();

            return builder;
        }
    }
}
