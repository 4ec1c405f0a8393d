using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Сведения об устройстве (терминале iiko)
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// Id терминала iiko, Guid.Empty если его не удалось получить
        /// </summary>
        Guid TryGetDeviceGuid();
    }
}
