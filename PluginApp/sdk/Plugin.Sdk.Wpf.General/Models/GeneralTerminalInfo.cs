using LazyCache;
using TerminalService.Sdk.Helpers;

namespace Plugin.Sdk.Models
{
    /// <summary>
    /// Сведения о терминале, на котором работает плагин
    /// </summary>
    public sealed class GeneralTerminalInfo
    {
        /// <param name="appCache">Кэш, в котором хранится номер терминала</param>
        public GeneralTerminalInfo(IAppCache appCache)
        {
            // Read once at construction; a later change in the cache does not reach this object.
            TerminalNumber = appCache.GetTerminalNumber();
        }

        /// <summary>
        /// Номер терминала
        /// </summary>
        public int TerminalNumber { get; }
    }
}
