/*
 * Resource service whose dark-theme choice follows the DarkMode flag in the plugin configuration.
 */
using Plugin.Sdk.Wpf.Services;

namespace Plugin.App.Services.SailPlay
{
    using Models.Configs;
    using Plugin.Sdk.Services;

    public class SimpleResourceService : ResourceService
    {
        private readonly RemoteConfigurationService<SailPlayPluginConfig> _config;

        public SimpleResourceService(RemoteConfigurationService<SailPlayPluginConfig> config)
        {
            _config = config;
            // _config is set before Load, because IsDarkTheme dereferences it.
            Load();
        }

        /// <summary>
        /// Each access calls Get() again.
        /// </summary>
        protected override bool IsDarkTheme => _config.Get().DarkMode;
    }
}
