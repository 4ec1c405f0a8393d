namespace Plugin.App.Services.SailPlay
{
    #region using directives

    using Clients.SailPlay.Models;
    using LazyCache;
    using Models.Configs;
    using Plugin.Sdk.Models;
    using Plugin.Sdk.Services;
    using Serilog;
    using System.Linq;
    using TerminalService.Sdk.Interfaces;

    #endregion

    public sealed class SailPlayPluginConfigurationService : RemoteConfigurationService<SailPlayPluginConfig>
    {
        public SailPlayPluginConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo,
            IAppCache appCache, ILogger logger)
            : base(terminalService, terminalInfo, appCache, logger)
        {
        }

        protected override string BaseConfigFileName => "base.sailplay_plugin_config.json";

        protected override string ConfigFileName => "sailplay_plugin_config.json";

        public override SailPlayPluginConfig Load()
        {
            var config = base.Load();
            if (config.FirstSailPlayAccount.Server.TrimStart().StartsWith("http://"))
            {
                config.FirstSailPlayAccount.Server = config.FirstSailPlayAccount.Server.Replace("http://", "https://");
                Save(config);
            }

            return config;
        }

        /// <summary>
        /// In the defaults the second account is an empty config, the card-number length range is
        /// kept as the string "10", and the tag list starts empty.
        /// </summary>
        protected override SailPlayPluginConfig GetDefaultConfig() => new SailPlayPluginConfig
        {
            FirstSailPlayAccount = DefaultConfig,
            SecondSailPlayAccount = new SailPlayConfig(),
            IsBonusesUse = true,
            PrintAdditionalInformation = true,
            AutoShowLoyalty = true,
            DarkMode = true,
            RangeCountCharCardNumber = "10",
            TagList = Enumerable.Empty<string>().ToList()
        };

        /// <summary>
        /// A new instance is built on each read, so a returned default is never shared.
        /// </summary>
        private SailPlayConfig DefaultConfig =>
            new SailPlayConfig
            {
                Server = "https://sailplay.ru",
                PinCode = string.Empty,
                StoreDepartmentId = string.Empty,
                StoreDepartmentKey = string.Empty
            };
    }
}
