/*
 * Hosts ReactiveUI routing in a WPF window: each view model that Router makes current is resolved
 * to its IViewFor view and placed in a ContentControl. The constructor replaces the global
 * RxApp.MainThreadScheduler with this window's dispatcher. The window must therefore be created on
 * the STA thread that runs it, and the window created last takes over that scheduler. Theme
 * brushes and scanner listening are attached only when the plugin container provides them.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Plugin.Sdk.Wpf.Exceptions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// Окно плагина с навигацией: показывает текущую модель представления <see cref="Router"/> через ее представление
    /// (IViewFor&lt;T&gt; из сборки плагина, найденное ViewLocator ReactiveUI)
    /// </summary>
    public class AppRouterScreen : Window, IScreen
    {
        private readonly ContentControl _host = new ContentControl
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };

        /// <summary>
        /// Создает окно в текущем (STA) потоке; RxApp.MainThreadScheduler становится диспетчером этого окна
        /// </summary>
        public AppRouterScreen()
        {
            WpfPlatform.EnsureRegistered();
            var scheduler = new WpfDispatcherScheduler(Dispatcher);
            RxApp.MainThreadScheduler = scheduler;
            Router = new RoutingState(scheduler);

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            PluginContext.Container?.ResolveOptional<ResourceService>()?.SetTheme(Resources);
            // SetResourceReference looks the brushes up dynamically, so the window still opens
            // with default colours when no ResourceService supplied them.
            SetResourceReference(BackgroundProperty, "BackgroundBrush");
            SetResourceReference(ForegroundProperty, "ForegroundBrush");
            Content = _host;

            var subscription = Router.CurrentViewModel
                .ObserveOn(scheduler)
                .Subscribe(ShowViewModel);
            (PluginContext.Container?.ResolveOptional<IDialogNotifyService>() as DialogNotifyService)?.Attach(this);
            // Disposing on Closed stops view switching for a window that is no longer shown.
            Closed += (s, e) => subscription.Dispose();
        }

        /// <inheritdoc />
        public RoutingState Router { get; }

        /// <summary>
        /// Окно
        /// </summary>
        public Window View => this;

        private void ShowViewModel(IRoutableViewModel viewModel)
        {
            if (viewModel == null)
            {
                _host.Content = null;
                return;
            }

            // A view model with no registered view throws ViewNotFoundException inside the router
            // subscription.
            var view = ViewLocator.Current.ResolveView(viewModel) ?? throw new ViewNotFoundException(viewModel.GetType());
            view.ViewModel = viewModel;
            _host.Content = view;
        }
    }
}
