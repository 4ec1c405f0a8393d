using System.Reflection;
using Autofac;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// Регистрации ReactiveUI для WPF (то, что дал бы ReactiveUI.WPF): активация представлений по Loaded/Unloaded,
    /// наблюдение за свойствами зависимостей, представления плагина для его моделей представления, ResourceService.
    /// Выполняются один раз, при создании первого окна плагина: вне Windows типы WPF не загружаются
    /// </summary>
    internal static class WpfPlatform
    {
        private static readonly object Lock = new object();
        private static bool _registered;

        /// <summary>
        /// Сборка плагина, в которой ищутся представления
        /// </summary>
        internal static Assembly ViewsAssembly { get; set; }

        internal static void EnsureRegistered()
        {
            // The lock keeps two windows created at the same time on different threads from
            // registering twice.
            lock (Lock)
            {
                if (_registered)
                {
                    return;
                }

                // сначала собственные регистрации ReactiveUI
                _ = RxApp.MainThreadScheduler;

                var resolver = Locator.CurrentMutable;
                resolver.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
                resolver.RegisterConstant(new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
                // Registered as a factory, so each lookup asks the current container. After stop
                // it yields null.
                resolver.Register(() => PluginContext.Container?.ResolveOptional<ResourceService>(), typeof(ResourceService));
                // ViewsAssembly must be set before the first window is created. A later value is
                // ignored, because registration runs only once.
                if (ViewsAssembly != null)
                {
                    resolver.RegisterViewsForViewModels(ViewsAssembly);
                }

                _registered = true;
            }
        }
    }
}
