/*
 * Privileges tab: asks the loyalty client for the guest's marketing-action balance and shows each
 * action that has a remaining purchase count. Each count gets the matching Russian word form, and
 * the collection is swapped in on the UI thread.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Clients.SailPlay.Enums;
    using Clients.SailPlay.Interfaces;
    using Extensions;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api.Data.Orders;
    using Serilog;

    /// <summary>
    /// Привилегии гостя: сколько покупок осталось до получения привилегии
    /// </summary>
    public class UserPrivilegeViewModel : GuestPageViewModel
    {
        private readonly IUserClient _userClient;

        public UserPrivilegeViewModel(ILogger logger, IOrderUserService userService, IUserClient userClient, IOrder order, IScreen screen)
            : base(logger, userService, order, screen)
        {
            _userClient = userClient;
            Privileges = new ObservableCollection<UserPrivilegeItem>();

            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Привилегии гостя
        /// </summary>
        [Reactive]
        public ObservableCollection<UserPrivilegeItem> Privileges { get; set; }

        public override string UrlPathSegment => "UserPrivilegeView";

        /// <summary>
        /// Загрузка привилегий гостя заказа из баланса маркетинговых акций
        /// </summary>
        protected override void LoadGuestData()
        {
            var userData = UserService.GetUserData(Order);
            if (userData == null)
            {
                return;
            }

            var balance = _userClient.GetUserActionsBalance(userData.GetUserIdParam()).Data;
            // A missing guest, missing response, non-Ok status or missing action list leaves the
            // tab empty.
            if (balance == null || balance.Status != ResponceStatus.Ok || balance.MarketingActionInfo == null)
            {
                return;
            }

            // Actions without RemainingCount are skipped. The description falls back to the name,
            // and the count is truncated to int.
            var privileges = balance.MarketingActionInfo
                .Where(item => item.RemainingCount.HasValue)
                .Select(item => new UserPrivilegeItem
                {
                    Description = item.Description ?? item.Name,
                    Count = (int)item.RemainingCount.Value,
                    CountPostfix = GetCountPostfix((int)item.RemainingCount.Value)
                })
                .ToList();

            Dispatcher?.Invoke(() => Privileges = new ObservableCollection<UserPrivilegeItem>(privileges));
        }

        /// <summary>
        /// Форма слова для количества покупок (Покупка, Покупки, Покупок)
        /// </summary>
        private static string GetCountPostfix(int count)
        {
            // The word form depends on the last two digits: 1, 21 and 101 give Покупка; 2–4 and
            // 22–24 give Покупки; 0, 5–20, 25 and 111–114 give Покупок. Abs makes -3 behave like
            // 3.
            var lastTwo = Math.Abs(count) % 100;
            var last = lastTwo % 10;
            // Endings 11–14 skip both checks, so 11, 12 and 112 reach Покупок even though they end
            // in 1 or 2.
            if (lastTwo is < 11 or > 14)
            {
                if (last == 1)
                {
                    return "Покупка";
                }

                if (last is >= 2 and <= 4)
                {
                    return "Покупки";
                }
            }

            return "Покупок";
        }
    }
}
