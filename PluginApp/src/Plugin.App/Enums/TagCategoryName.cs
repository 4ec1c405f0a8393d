namespace Plugin.App.Enums
{
    /// <summary>
    /// Unknown is the zero value, so an unset category reads as Unknown rather than Visible.
    /// </summary>
    public enum TagCategoryName
    {
        /// <summary>
        /// Не определённая
        /// </summary>
        Unknown,
        /// <summary>
        /// Используется для тегов, которые есть у пользователя
        /// </summary>
        Visible,
        /// <summary>
        /// Ручная установка тегов
        /// </summary>
        Manual,
        /// <summary>
        /// Доступны только конфигуратору, очередь значйчения
        /// </summary>
        FromLocalConfig
    }
}
