/*
 * Wires the plugin's services, API clients and configuration into the Autofac container used by
 * the SDK host. The cache and the product, check-in and order services are shared singletons,
 * while the clients are created per resolve. The SailPlay account is pulled from remote
 * configuration whenever it is requested. Tags are empty and Stop does nothing.
 */
using Autofac;
using Clients.Payload.Client;
using Clients.Payload.Interfaces;
using Clients.SailPlay.Clients;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services.IikoFront;
using Plugin.App.Services.SailPlay;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;

namespace Plugin
{
    /// <summary>
    /// Плагин
    /// </summary>
    public class FrontPlugin : IFrontPlugin
    {
        /// <summary>
        /// Метки
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetTags(Autofac.IComponentContext context)
        {
            // Returns an empty dictionary, so the plugin adds no tags.
            return new System.Collections.Generic.Dictionary<string, string>();
        }
        
        /// <summary>
        /// Конфигурация плагина
        /// </summary>
        /// <param name="builder"></param>
        public void Configuration(ContainerBuilder builder)
        {
            // One cache instance is shared by every service that takes IAppCache.
            builder
                .Register(context => new CachingService()).As<IAppCache>()
                .SingleInstance();
            
            builder.RegisterType<ProductService>().As<IProductService>()
                .SingleInstance();
            
            // AutoActivate builds this singleton as soon as the container is built, without
            // waiting for anything to request it.
            builder.RegisterType<QuickCheckinService>().As<IQuickCheckinService>()
                .SingleInstance().AutoActivate();
            
            builder.RegisterType<OrderService>().As<IOrderService>()
                .SingleInstance();
            
            // Registrations without a lifetime use Autofac's default, so each resolve gets a new
            // client instance.
            builder.RegisterType<PromocodeClient>().As<IPromocodeClient>();
            builder.RegisterType<PurchaseClient>().As<IPurchaseClient>();
            builder.RegisterType<SenderClient>().As<ISenderClient>();
            builder.RegisterType<BasketClient>().As<IBasketClient>();
            builder.RegisterType<LoginClient>().As<ILoginClient>();
            builder.RegisterType<UserClient>().As<IUserClient>();
            builder.RegisterType<PayloadClient>().As<IPayloadClient>();
            
            builder.RegisterTerminalMonitoringComponents();

            // Lifetime is the default per-dependency one, so every resolve calls
            // configService.Get() again and returns the current FirstSailPlayAccount, registered
            // under its own type.
            builder.Register(context => 
                    {
                        var configService = context.Resolve<RemoteConfigurationService<App.Models.Configs.SailPlayPluginConfig>>();
                        return configService.Get().FirstSailPlayAccount;
                    })
                .AsSelf();
        }

        /// <summary>
        /// Остановка
        /// </summary>
        public void Stop(IContainer container)
        {
        }
    }
}
