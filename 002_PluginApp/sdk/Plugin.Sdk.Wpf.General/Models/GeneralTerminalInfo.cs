using System;
using LazyCache;
using Plugin.Sdk.Interfaces;
using TerminalService.Sdk.Helpers;

namespace Plugin.Sdk.Models
{
    /// <summary>
    /// Сведения о терминале, на котором работает плагин
    /// </summary>
    public sealed class GeneralTerminalInfo
    {
        /// <param name="constants">Константы плагина</param>
        /// <param name="deviceService">Сведения об устройстве</param>
        /// <param name="appCache">Кэш, в котором хранится номер терминала</param>
        public GeneralTerminalInfo(IGeneralConstantsService constants, IDeviceService deviceService, IAppCache appCache)
        {
            ComponentKey = constants.ComponentKey;
            DeviceId = deviceService.TryGetDeviceGuid();
            TerminalNumber = appCache.GetTerminalNumber();
        }

        /// <summary>
        /// Ключ компонента (плагина)
        /// </summary>
        public string ComponentKey { get; }

        /// <summary>
        /// Id терминала iiko
        /// </summary>
        public Guid DeviceId { get; }

        /// <summary>
        /// Номер терминала
        /// </summary>
        public int TerminalNumber { get; }
    }
}
