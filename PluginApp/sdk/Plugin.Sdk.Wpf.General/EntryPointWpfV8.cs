using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.CompilerServices;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.Services;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Serilog;
using Serilog.Core;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk
{
    /// <summary>
    /// Точка входа плагина iikoFront: логгер в лог iiko, контейнер (сервисы iiko, сервисы SDK, классы плагина по соглашению,
    /// регистрации плагина), сервис терминала, классы с <see cref="PrecreationAttribute"/>, процессоры чеков и оплат
    /// </summary>
    /// <typeparam name="TPlugin">Плагин</typeparam>
    /// <typeparam name="TConstants">Константы плагина</typeparam>
    public abstract class EntryPointWpfV8<TPlugin, TConstants> : IFrontPluginEntry
        where TPlugin : IFrontPlugin, new()
        where TConstants : IGeneralConstantsService, new()
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the plug-in is created before the
        /// logger exists.
        /// </summary>
        private readonly TPlugin _plugin = new TPlugin();
        private readonly Logger _logger;
        private readonly IContainer _container;
        private readonly List<object> _precreated = new List<object>();
        private readonly CompositeDisposable _registrations = new CompositeDisposable();
        private readonly IReadOnlyList<Type> _pluginTypes;

        /// <summary>
        /// Запуск плагина
        /// </summary>
        protected EntryPointWpfV8()
        {
            var assembly = typeof(TPlugin).Assembly;
            _logger = GetLoggerConfiguration()
                .WriteTo.Sink(new HostLogSink())
                .CreateLogger();
            // Code that logs through the static Log writes to the same sinks. Dispose resets it
            // only while it is still this logger.
            Log.Logger = _logger;
            _logger.Information("Starting plug-in {Assembly} {Version}", assembly.GetName().Name, assembly.GetName().Version);

            try
            {
                // Types are loaded once and reused for registration and precreation.
                _pluginTypes = GetLoadableTypes(assembly);
                var builder = new ContainerBuilder();
                // With Autofac the last registration of a service wins. So convention
                // registrations override PreBuild and the SDK, and the plug-in's Configuration
                // overrides them all.
                RegisterHostServices(builder);
                RegisterSdkServices(builder);
                PreBuild(builder, assembly);
                RegisterPluginTypes(builder, assembly);
                _plugin.Configuration(builder);

                _container = builder.Build();
                // This is set only after a successful build and cleared in Dispose.
                PluginContext.Container = _container;
                WpfPlatform.ViewsAssembly = assembly;
                _logger.Information("Container built, plug-in tags: {@Tags}", _plugin.GetTags(_container));

                // This runs after the build, because the terminal service is resolved from the
                // container.
                if (ConnectionWithMq)
                {
                    ConnectTerminalService();
                }

                // Precreated classes are single instances, so the processors resolved next reuse
                // them.
                Precreate();
                RegisterProcessors();
                _logger.Information("Plug-in {Assembly} started", assembly.GetName().Name);
            }
            catch (Exception e)
            {
                _logger.Fatal(e, "Plug-in {Assembly} failed to start: {Message}", assembly.GetName().Name, e.Message);
                // The host sees the failed start; the error is logged first.
                throw;
            }
        }

        /// <summary>
        /// Подключать ли сервис терминала (терминальные задачи) при старте
        /// </summary>
        protected virtual bool ConnectionWithMq => false;

        /// <summary>
        /// Конфигурация логгера плагина; SDK добавляет к ней отправку в лог iiko
        /// </summary>
        protected virtual LoggerConfiguration GetLoggerConfiguration()
        {
            return new LoggerConfiguration();
        }

        /// <summary>
        /// Регистрации перед регистрацией классов плагина по соглашению
        /// </summary>
        /// <param name="builder">Построитель контейнера</param>
        /// <param name="assembly">Сборка плагина</param>
        public virtual ContainerBuilder PreBuild(ContainerBuilder builder, Assembly assembly)
        {
            return builder;
        }

        /// <summary>
        /// Остановка плагина: процессоры снимаются с регистрации, созданные при старте классы освобождаются,
        /// плагин останавливается, контейнер освобождается
        /// </summary>
        public void Dispose()
        {
            _logger.Information("Stopping plug-in");
            // Processors are unregistered first, so the host stops calling them before anything is
            // disposed.
            _registrations.Dispose();

            // Instances are disposed in reverse creation order. One failure does not stop the
            // others.
            foreach (var instance in Enumerable.Reverse(_precreated).OfType<IDisposable>())
            {
                try
                {
                    instance.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to dispose {Type}: {Message}", instance.GetType().FullName, e.Message);
                }
            }

            // The plug-in stops while its container is still usable.
            _plugin.Stop(_container);
            _container.Dispose();
            PluginContext.Container = null;
            _logger.Information("Plug-in stopped");

            if (ReferenceEquals(Log.Logger, _logger))
            {
                Log.Logger = Logger.None;
            }

            // The logger is disposed last, so every step above can still log.
            _logger.Dispose();
        }

        private void RegisterHostServices(ContainerBuilder builder)
        {
            // ExternallyOwned keeps container disposal from disposing host objects.
            builder.RegisterInstance(HostContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.RegisterInstance(HostContext.Notifications).As<INotificationService>().ExternallyOwned();
            // Credentials are fetched on first resolve and then kept.
            builder.Register(context => context.Resolve<IOperationService>().GetCredentials()).As<ICredentials>().SingleInstance();
            builder.RegisterInstance(_logger).As<ILogger>().ExternallyOwned();
        }

        private static void RegisterSdkServices(ContainerBuilder builder)
        {
            builder.RegisterType<TConstants>().As<IGeneralConstantsService>().SingleInstance();
            builder.RegisterType<SafeExternalDataService>().As<ISafeExternalDataService>().SingleInstance();
            builder.RegisterType<LocalCacheService>().As<ILocalCacheService>().SingleInstance();
            builder.RegisterType<DeviceService>().As<IDeviceService>().SingleInstance();
            builder.RegisterType<GeneralTerminalInfo>().AsSelf().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<DialogNotifyService>().As<IDialogNotifyService>().SingleInstance();
        }

        /// <summary>
        /// Классы сборки плагина: как они сами, их интерфейсы и их базовые классы из сборок плагина и SDK
        /// (например RemoteConfigurationService&lt;T&gt;, ResourceService), по одному экземпляру
        /// </summary>
        private void RegisterPluginTypes(ContainerBuilder builder, Assembly assembly)
        {
            var sdkAssembly = typeof(EntryPointWpfV8<,>).Assembly;
            foreach (var type in _pluginTypes)
            {
                Type[] services;
                try
                {
                    if (!IsRegisteredByConvention(type))
                    {
                        continue;
                    }

                    var baseTypes = new List<Type>();
                    // Only bases from the plug-in or SDK assembly become services; the walk stops
                    // before object.
                    for (var baseType = type.BaseType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
                    {
                        if (baseType.Assembly == assembly || baseType.Assembly == sdkAssembly)
                        {
                            baseTypes.Add(baseType);
                        }
                    }

                    // IDisposable and IAsyncDisposable are kept out of the service list, so they
                    // are never resolved as services.
                    services = type.GetInterfaces()
                        .Where(item => item != typeof(IDisposable) && item != typeof(IAsyncDisposable))
                        .Concat(baseTypes)
                        .ToArray();
                }
                catch (Exception e)
                {
                    // тип, который ссылается на недоступную сборку (например WPF вне Windows)
                    _logger.Debug("Type {Type} is not registered: {Message}", type.FullName, e.Message);
                    continue;
                }

                // One instance per container, shared by all its services. IEnumerable resolves, as
                // RegisterProcessors uses, get every implementation.
                builder.RegisterType(type).AsSelf().As(services).SingleInstance();
            }
        }

        private bool IsRegisteredByConvention(Type type)
        {
            // Skips types that cannot be or must not be registered here. The plug-in and constants
            // are registered elsewhere, and entry points must not be registered at all.
            if (!type.IsClass || type.IsAbstract || type.IsGenericTypeDefinition
                || type.IsDefined(typeof(CompilerGeneratedAttribute), false)
                || typeof(Delegate).IsAssignableFrom(type)
                || type == GetType() || type == typeof(TPlugin) || type == typeof(TConstants) || IsEntryPoint(type))
            {
                return false;
            }

            // Only public constructors count, so a class without one is skipped.
            var constructors = type.GetConstructors();
            foreach (var parameter in constructors.SelectMany(item => item.GetParameters()))
            {
                // контейнер разбирает параметры конструкторов при построении: тип параметра, который не загружается здесь, бросает исключение
                _ = parameter.ParameterType;
            }

            return constructors.Length > 0;
        }

        private static bool IsEntryPoint(Type type)
        {
            // Matches any closed EntryPointWpfV8<,> anywhere in the base chain.
            for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(EntryPointWpfV8<,>))
                {
                    return true;
                }
            }

            return false;
        }

        private IReadOnlyList<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // типы, которые не загружаются здесь (например WPF вне Windows), пропускаются
                _logger.Debug("{Count} types of {Assembly} can't be loaded here", e.Types.Count(item => item == null), assembly.GetName().Name);
                // Types that fail to load are null in e.Types.
                return e.Types.Where(item => item != null).ToList();
            }
        }

        private void ConnectTerminalService()
        {
            // TryResolve does not throw when no terminal service is registered.
            if (_container.TryResolve<ITerminalService>(out var terminalService))
            {
                _logger.Information("Terminal service {Type} connected", terminalService.GetType().Name);
            }
            else
            {
                _logger.Warning("No terminal service is registered: the plug-in's Configuration must call RegisterTerminalMonitoringComponents");
            }
        }

        private void Precreate()
        {
            // The attribute must be on the type itself. A type that is not registered fails to
            // resolve; the failure is logged and start continues.
            foreach (var type in _pluginTypes.Where(item => item.IsDefined(typeof(PrecreationAttribute), false)))
            {
                try
                {
                    _precreated.Add(_container.Resolve(type));
                    _logger.Information("Created {Type}", type.FullName);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to create {Type}: {Message}", type.FullName, e.Message);
                }
            }
        }

        private void RegisterProcessors()
        {
            var operations = _container.Resolve<IOperationService>();
            foreach (var processor in _container.Resolve<IEnumerable<IChequeTaskProcessor>>())
            {
                try
                {
                    // Tokens are kept for Dispose. A processor that fails to register is logged
                    // and skipped.
                    _registrations.Add(operations.RegisterChequeTaskProcessor(processor));
                    _logger.Information("Cheque task processor {Type} registered", processor.GetType().FullName);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to register cheque task processor {Type}: {Message}", processor.GetType().FullName, e.Message);
                }
            }

            foreach (var processor in _container.Resolve<IEnumerable<IPaymentProcessor>>())
            {
                try
                {
                    _registrations.Add(operations.RegisterPaymentProcessor(processor));
                    _logger.Information("Payment processor {Type} registered for payment system {Key} ({Name})",
                        processor.GetType().FullName, processor.PaymentSystemKey, processor.PaymentSystemName);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to register payment processor {Type}: {Message}", processor.GetType().FullName, e.Message);
                }
            }
        }
    }
}
