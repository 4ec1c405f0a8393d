using Autofac;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Контекст плагина
    /// </summary>
    public static class PluginContext
    {
        /// <summary>
        /// Контейнер плагина: задается точкой входа при старте, null после остановки
        /// </summary>
        public static IContainer Container { get; set; }
    }
}
