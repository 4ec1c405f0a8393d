namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// Константы плагина
    /// </summary>
    public interface IGeneralConstantsService
    {
        /// <summary>
        /// Ключ компонента (плагина)
        /// </summary>
        string ComponentKey { get; }
    }
}
