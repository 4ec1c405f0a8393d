namespace Plugin.App.Models
{
    using Enums;

    /// <summary>
    /// Опции окна
    /// </summary>
    public struct WindowOptions
    {
        /// <summary>
        /// Флаг отрытия диалогового окна
        /// </summary>
        public OpenKind OpenKind { get; set; }
    }
}
