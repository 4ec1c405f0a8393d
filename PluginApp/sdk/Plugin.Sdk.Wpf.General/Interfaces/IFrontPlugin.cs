using System.Collections.Generic;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Плагин: его регистрации в контейнере и остановка
    /// </summary>
    public interface IFrontPlugin
    {
        /// <summary>
        /// Метки плагина, которые пишутся в лог при старте
        /// </summary>
        Dictionary<string, string> GetTags(IComponentContext context);

        /// <summary>
        /// Регистрации плагина в контейнере
        /// </summary>
        void Configuration(ContainerBuilder builder);

        /// <summary>
        /// Остановка плагина
        /// </summary>
        void Stop(IContainer container);
    }
}
