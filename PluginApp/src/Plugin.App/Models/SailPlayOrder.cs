using System;
using System.Collections.Generic;
using Clients.SailPlay.Models;
using Plugin.App.Services.SailPlay;

namespace Plugin.App.Models
{
    /// <summary>
    /// Расширенная модель заказа для работы с SailPlay
    /// </summary>
    public class SailPlayOrder
    {
        /// <summary>
        /// Идентификатор родительского заказа
        /// </summary>
        public Guid ParentOrderId { get; set; }

        /// <summary>
        /// Гость, которым выполнялся checkin
        /// </summary>
        /// <remarks>Т.к. в дочернем заказе уже есть гость, то указывать его снова не нужно. Во избежании ошибок в интерфейсе iiko.</remarks>
        public Guid CheckInGuest { get; set; }

        /// <summary>
        /// Номер заказа в рамках SailPlay
        /// </summary>
        public string SailPlayOrderNumber { get; set; }

        /// <summary>
        /// Общая сумма скидок от sailplay
        /// </summary>
        public decimal SailPointDiscount { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until assigned. Check before adding products.
        /// </summary>
        public Dictionary<int, Product> Products { get; set; }

        /// <summary>
        /// Also null until assigned, unlike the Guid properties, which default to Guid.Empty.
        /// </summary>
        public ICollection<Guid> ChildOrderIds { get; set; }

        /// <summary>
        /// Null until assigned, like the collections above.
        /// </summary>
        public OrderAttributes Attributes { get; set; }
    }
}
