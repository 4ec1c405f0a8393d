using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    /// <summary>
    /// Константы плагина SailPlay
    /// </summary>
    public class GeneralConstantsService : IGeneralConstantsService
    {
        /// <inheritdoc />
        public string ComponentKey => "sailplay";
    }
}
