namespace Plugin.Sdk.Wpf.Interfaces
{
    /// <summary>
    /// Окна с сообщениями
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Показать сообщение в модальном окне и дождаться его закрытия
        /// </summary>
        /// <param name="title">Заголовок</param>
        /// <param name="message">Сообщение</param>
        /// <param name="btnMessage">Текст кнопки, которая закрывает окно</param>
        void ShowNotification(string title, string message, string btnMessage);
    }
}
