namespace Plugin.App.Models.SailPlay
{
    using System;
    using ReactiveUI.Fody.Helpers;

    /// <summary>
    /// Сущность для боллов списания
    /// </summary>
    public class ModifyItem
    {
        /// <summary>
        /// Id позиции заказа
        /// </summary>
        [Reactive]
        public Guid Id { get; set; }

        /// <summary>
        /// Название позиции
        /// </summary>
        [Reactive]
        public string Name { get; set; }

        /// <summary>
        /// Текущее количество
        /// </summary>
        [Reactive]
        public int Amount { get; set; }

        /// <summary>
        /// Максимально возможное количество
        /// </summary>
        [Reactive]
        public int MaxAmount { get; set; }

        /// <summary>
        /// Чекбокс
        /// </summary>
        [Reactive]
        public bool IsFullAmount { get; set; }
    }
}
