namespace Plugin.App.Models.Configs
{
    using System.Collections.Generic;
    using Clients.SailPlay.Models;

    /// <summary>
    /// Конфигурации плагина
    /// </summary>
    public class SailPlayPluginConfig
    {
        /// <summary>
        /// Максимальное количество символов для проверки по карте
        /// </summary>
        public string RangeCountCharCardNumber { get; set; } = "10";

        /// <summary>
        /// Первый аккаунт SailPlay
        /// </summary>
        public SailPlayConfig FirstSailPlayAccount { get; set; }

        /// <summary>
        /// Второй аккаунт SailPlay
        /// </summary>
        public SailPlayConfig SecondSailPlayAccount { get; set; }

        /// <summary>
        /// Темный режим плагина
        /// </summary>
        public bool DarkMode { get; set; }

        /// <summary>
        /// Настройка "Использовать бонусы"
        /// </summary>
        public bool IsBonusesUse { get; set; }

        /// <summary>
        /// Автоматически показывать окно лояльности
        /// </summary>
        public bool AutoShowLoyalty { get; set; }

        /// <summary>
        /// Печатать дополнительную информацию
        /// (Количество бонусов / Имя гостя / Размер скидки)
        /// </summary>
        public bool PrintAdditionalInformation { get; set; }

        /// <summary>
        /// Теги для блюд
        /// </summary>
        public List<string> TagList { get; set; }
    }
}
