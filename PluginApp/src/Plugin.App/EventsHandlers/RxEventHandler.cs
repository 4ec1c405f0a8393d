using Resto.Front.Api.Data.Orders;
using System.Reactive.Subjects;

namespace Plugin.App.EventsHandlers
{
    /// <summary>
    /// Обработка событий
    /// </summary>
    public static class RxEventHandler
    {
        /// <summary>
        /// При разделении счета
        /// </summary>
        public static ISubject<IOrder> OrderSplitHandler { get; } = new Subject<IOrder>();
    }
}
