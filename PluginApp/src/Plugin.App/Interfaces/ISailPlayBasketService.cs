namespace Plugin.App.Interfaces
{
    /// <summary>
    /// This is the single operation, and the plugin menu button calls it from a thread-pool task,
    /// off the UI thread.
    /// </summary>
    public interface ISailPlayBasketService
    {
        /// <summary>
        /// Синхронизовать продукты в Sail Play
        /// </summary>
        void SendNomenclature();
    }
}
