namespace Plugin.App.Models.SailPlay
{
    /// <summary>
    /// Модель предпочтений
    /// </summary>
    public class PreferenceItem
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Для списка Code
        /// </summary>
        public string PromoCode { get; set; }

        /// <summary>
        /// Значение предпочтения
        /// </summary>
        public string Name { get; set; } 
    
        /// <summary>
        /// Удобное название предпочтения
        /// </summary>
        /// <remarks>Подгружается из CSV</remarks>
        public string Alias { get; set; }
        
        /// <summary>
        /// Описание предпочтения
        /// </summary>
        public string Description { get; set; }
    }
}
