namespace Plugin.App.Interfaces
{
    /// <summary>
    /// Проверка введенных и отсканированных значений
    /// </summary>
    public interface IValidateService
    {
        /// <summary>
        /// Является ли значение номером телефона
        /// </summary>
        bool Phone(string value);

        /// <summary>
        /// Является ли значение номером карты
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="rangeCountCharCardNumber">Количество символов карты: "10" или диапазон "8-12"</param>
        bool Card(string value, string rangeCountCharCardNumber);

        /// <summary>
        /// Является ли значение qr-кодом быстрого чек-ина
        /// </summary>
        bool QuickCheckin(string value);
    }
}
