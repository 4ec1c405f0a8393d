/*
 * Points-history tab: lists non-zero point changes newest first and rebuilds each row's running
 * balance backwards from the guest's current total. It then swaps the collection in on the UI
 * thread.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.Generic;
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
    /// История бонусных баллов гостя
    /// </summary>
    public class PointsHistoryViewModel : GuestPageViewModel
    {
        public PointsHistoryViewModel(ILogger logger, IOrderUserService userService, IOrder order, IScreen screen)
            : base(logger, userService, order, screen)
        {
            Rows = new ObservableCollection<PointsHistoryRow>();

            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Записи истории бонусов, последние сверху
        /// </summary>
        [Reactive]
        public ObservableCollection<PointsHistoryRow> Rows { get; set; }

        public override string UrlPathSegment => "PointsHistoryView";

        /// <summary>
        /// Загрузка истории бонусов гостя заказа
        /// </summary>
        protected override void LoadGuestData()
        {
            var userData = UserService.GetUserData(Order);
            // The int cast truncates any fraction of the total; with no guest or points data the
            // walk starts from 0.
            var balance = (int)(userData?.Points?.Total ?? 0);
            var rows = new List<PointsHistoryRow>();
            foreach (var item in userData?.History?.Where(row => row.PointsDelta != 0).OrderByDescending(row => row.ActionDate)
                         ?? Enumerable.Empty<Clients.SailPlay.Models.HistoryRow>())
            {
                // Row numbers are 1-based in newest-first order, because Count is read before the
                // add.
                rows.Add(new PointsHistoryRow
                {
                    Id = rows.Count + 1,
                    DateTime = item.ActionDate.LocalDateTime,
                    Name = item.Name,
                    Action = item.Action,
                    OrderNum = item.OrderNum,
                    DeltaPoints = item.PointsDelta,
                    CurrentPointBalance = balance
                });
                // Each row shows the balance after its change. Subtracting the delta gives the
                // balance before it, which is the balance after the next older row. Example: total
                // 150 with changes +50 (newest) and +100 gives rows showing 150 and 100.
                balance -= item.PointsDelta;
            }

            Dispatcher?.Invoke(() => Rows = new ObservableCollection<PointsHistoryRow>(rows));
        }
    }
}
