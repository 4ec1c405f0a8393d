/*
 * Orders-history tab: keeps one loyalty history entry per order number, sorts newest first and
 * numbers the rows from 1, then swaps the collection in on the UI thread.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// История заказов гостя
    /// </summary>
    public class OrdersHistoryViewModel : GuestPageViewModel
    {
        public OrdersHistoryViewModel(ILogger logger, IOrderUserService userService, IOrder order, IScreen screen)
            : base(logger, userService, order, screen)
        {
            Rows = new ObservableCollection<OrderHistoryRow>();

            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Заказы гостя, последние сверху
        /// </summary>
        [Reactive]
        public ObservableCollection<OrderHistoryRow> Rows { get; set; }

        public override string UrlPathSegment => "OrdersHistoryView";

        /// <summary>
        /// Загрузка истории заказов гостя заказа
        /// </summary>
        protected override void LoadGuestData()
        {
            var userData = UserService.GetUserData(Order);
            // Example: entries (#5, Mon), (#5, Tue), (#7, Wed) group to #5, keeping its first
            // source entry (Mon), and #7. Sorted newest first they become 1: #7 Wed and 2: #5 Mon.
            // Entries with an empty order number are dropped.
            var rows = userData?.History?
                .Where(item => !string.IsNullOrEmpty(item.OrderNum))
                .GroupBy(item => item.OrderNum)
                .Select(group => group.First())
                .OrderByDescending(item => item.ActionDate)
                .Select((item, index) => new OrderHistoryRow
                {
                    Id = index + 1,
                    DateTime = item.ActionDate,
                    OrderNum = item.OrderNum,
                    OrderPrice = item.Price.ToString("0.00")
                })
                .ToList();

            // A null guest or history gives an empty table.
            Dispatcher?.Invoke(() => Rows = new ObservableCollection<OrderHistoryRow>(rows ?? Enumerable.Empty<OrderHistoryRow>()));
        }
    }
}
