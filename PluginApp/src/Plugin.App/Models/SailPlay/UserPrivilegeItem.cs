namespace Plugin.App.Models.SailPlay
{
    /// <summary>
    /// Модель доступных привилегий для пользователя 
    /// </summary>
    public class UserPrivilegeItem
    {
        /// <summary>
        /// Наименование привилегии
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Форма слова 
        /// (Покупка, Покупки, Покупок)
        /// </summary>
        public string CountPostfix { get; set; }

        /// <summary>
        /// Количество, требуемое для получения резерва привилегии
        /// </summary>
        public int Count { get; set; }
    }
}
