namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// Состояние панели статуса
    /// </summary>
    public enum StatusPanelState
    {
        /// <summary>
        /// Скрыта
        /// </summary>
        Hidden,

        /// <summary>
        /// Успех
        /// </summary>
        Success,

        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning,

        /// <summary>
        /// Ошибка
        /// </summary>
        Error
    }
}
