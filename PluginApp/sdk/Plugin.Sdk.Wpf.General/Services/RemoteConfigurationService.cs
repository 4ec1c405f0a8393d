using System;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using LazyCache;
using Newtonsoft.Json;
using Plugin.Sdk.Exceptions;
using Plugin.Sdk.Models;
using Resto.Front.Api;
using TerminalService.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Конфигурация плагина в JSON файлах папки конфигураций iiko (<see cref="HostContext.ConfigsDirectory"/>):
    /// <see cref="ConfigFileName"/>, если его нет - <see cref="BaseConfigFileName"/>, если нет и его - <see cref="GetDefaultConfig"/>
    /// </summary>
    /// <typeparam name="T">Тип конфигурации</typeparam>
    public abstract class RemoteConfigurationService<T>
        where T : class, new()
    {
        /// <summary>
        /// Starts with null, so each new subscriber gets null first until the first Save, then the
        /// latest saved config.
        /// </summary>
        private readonly BehaviorSubject<T> _changed = new BehaviorSubject<T>(null);
        private readonly GeneralTerminalInfo _terminalInfo;
        private readonly ILogger _logger;
        /// <summary>
        /// volatile so that Get on another thread sees the reference written by Load or Save.
        /// </summary>
        private volatile T _config;

        /// <param name="terminalService">Сервис терминала</param>
        /// <param name="terminalInfo">Сведения о терминале</param>
        /// <param name="appCache">Кэш приложения</param>
        /// <param name="logger">Логгер</param>
        protected RemoteConfigurationService(ITerminalService terminalService, GeneralTerminalInfo terminalInfo,
            IAppCache appCache, ILogger logger)
        {
            _terminalInfo = terminalInfo;
            _logger = logger;
        }

        /// <summary>
        /// Файл базовой конфигурации: читается, если нет <see cref="ConfigFileName"/>
        /// </summary>
        protected virtual string BaseConfigFileName => "base." + ConfigFileName;

        /// <summary>
        /// Файл конфигурации: читается и записывается
        /// </summary>
        protected virtual string ConfigFileName => typeof(T).Name.ToLowerInvariant() + ".json";

        /// <summary>
        /// Сохраненная конфигурация (null до первого сохранения)
        /// </summary>
        public IObservable<T> Changed => _changed.AsObservable();

        /// <summary>
        /// Загрузить конфигурацию из файла
        /// </summary>
        public virtual T Load()
        {
            // For T named ShopConfig this tries shopconfig.json, then base.shopconfig.json, then
            // the default. A file holding only "null" counts as absent.
            var config = Read(ConfigFileName) ?? Read(BaseConfigFileName);
            if (config == null)
            {
                _logger.Information("No configuration file {FileName} in {Directory}, terminal {TerminalNumber} uses the default configuration",
                    ConfigFileName, HostContext.ConfigsDirectory, _terminalInfo.TerminalNumber);
                config = GetDefaultConfig();
            }

            _config = config;
            return config;
        }

        /// <summary>
        /// Сохранить конфигурацию в <see cref="ConfigFileName"/> и сообщить о ней в <see cref="Changed"/>
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public void Save(T config)
        {
            var path = GetPath(ConfigFileName);
            // Creates the configs folder if it is missing, so WriteAllText does not fail on a new
            // terminal.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonConvert.SerializeObject(config, Formatting.Indented));
            // Stored before Changed fires, so a subscriber that calls Get sees the new config.
            _config = config;
            _logger.Information("Configuration saved to {Path}", path);
            _changed.OnNext(config);
        }

        /// <summary>
        /// Текущая конфигурация: загруженная или сохраненная, иначе загружается
        /// </summary>
        public T Get()
        {
            // Files are read only while nothing has been loaded or saved yet.
            return _config ?? Load();
        }

        /// <summary>
        /// Конфигурация по умолчанию
        /// </summary>
        protected virtual T GetDefaultConfig() => new T();

        private T Read(string fileName)
        {
            var path = GetPath(fileName);
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var config = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                _logger.Information("Configuration loaded from {Path}", path);
                return config;
            }
            catch (JsonException e)
            {
                // Only JSON errors are wrapped with the path; IO errors pass through as they are.
                throw new ConfigurationException(path, e);
            }
        }

        /// <summary>
        /// With no configs folder the file name is resolved against the process current directory.
        /// </summary>
        private static string GetPath(string fileName) =>
            Path.Combine(HostContext.ConfigsDirectory ?? string.Empty, fileName);
    }
}
