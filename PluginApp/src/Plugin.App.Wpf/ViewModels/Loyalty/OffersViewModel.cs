/*
 * Offers tab of the guest window. On load it fetches the guest's promo gifts and the dish lists
 * from the guest's attributes, keeps the dishes found in the menu as AddProductItem entries, and
 * swaps both collections in on the UI thread. Each item carries the order, credentials, services
 * and screen it needs to add itself to the order.
 */
namespace Plugin.App.Wpf.ViewModels.Loyalty
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Clients.SailPlay.Interfaces;
    using Extensions;
    using Interfaces;
    using Models.SailPlay;
    using Plugin.Sdk.Wpf.ViewModels;
    using ReactiveUI;
    using ReactiveUI.Fody.Helpers;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Security;
    using Serilog;

    /// <summary>
    /// Предложения гостю: подарки по промокодам и рекомендованные блюда, которые можно добавить в заказ
    /// </summary>
    public class OffersViewModel : GuestPageViewModel
    {
        private readonly ILoyaltySailPlayService _loyaltyService;
        private readonly IUserClient _userClient;
        private readonly IProductService _productService;
        private readonly IViewService _viewService;
        private readonly ICredentials _credentials;
        private readonly IOperationService _operationService;

        public OffersViewModel(
            ILogger logger,
            ILoyaltySailPlayService loyaltyService,
            IOrderUserService userService,
            IUserClient userClient,
            IProductService productService,
            IViewService viewService,
            ICredentials credentials,
            IOperationService operationService,
            IOrder order,
            IScreen screen)
            : base(logger, userService, order, screen)
        {
            _loyaltyService = loyaltyService;
            _userClient = userClient;
            _productService = productService;
            _viewService = viewService;
            _credentials = credentials;
            _operationService = operationService;
            Offers = new ObservableCollection<PreferenceItem>();
            Products = new ObservableCollection<AddProductItem>();

            // Started last, after every field that LoadGuestData reads on its worker thread is
            // assigned.
            LoadCommand.Execute().RunAsync();
        }

        /// <summary>
        /// Подарки по промокодам гостя
        /// </summary>
        [Reactive]
        public ObservableCollection<PreferenceItem> Offers { get; set; }

        /// <summary>
        /// Рекомендованные гостю блюда
        /// </summary>
        [Reactive]
        public ObservableCollection<AddProductItem> Products { get; set; }

        public override string UrlPathSegment => "OffersView";

        /// <summary>
        /// Загрузка предложений для гостя заказа
        /// </summary>
        protected override void LoadGuestData()
        {
            var userData = UserService.GetUserData(Order);
            if (userData == null)
            {
                // With no guest on the order, both collections stay empty.
                return;
            }

            var userIdParam = userData.GetUserIdParam();
            // A null result from the service is shown as no offers.
            var offers = _loyaltyService.GetPreference(userIdParam) ?? new List<PreferenceItem>();

            // Missing response data or result leaves attributes null, so no dishes are offered.
            var attributes = _userClient.GetUserAttributes(userIdParam).Data?.Result;
            // Example: recommended [A] and favourite [A, B] give SKUs A, A, B, and Distinct keeps
            // A and B. A SKU the product service cannot resolve is dropped. Null lists and items
            // with a null Value are skipped.
            var products = new[] { attributes?.RecommendedDish, attributes?.BonusDish, attributes?.FavouriteDish }
                .Where(values => values != null)
                .SelectMany(values => values)
                .SelectMany(item => item.Value?.GetSkus() ?? Enumerable.Empty<string>())
                .Distinct()
                .Select(_productService.GetProductByIdentifier)
                .Where(product => product != null)
                .Select(product => new AddProductItem
                {
                    Id = product.Id,
                    Name = product.Name,
                    Price = product.Price,
                    Order = Order,
                    Credentials = _credentials,
                    OperationService = _operationService,
                    ViewService = _viewService,
                    Screen = HostScreen
                })
                .ToList();

            // Runs on a worker thread, so both collections are replaced on the dispatcher. New
            // instances are assigned rather than filled, so the change is raised through the
            // reactive properties.
            Dispatcher?.Invoke(() =>
            {
                Offers = new ObservableCollection<PreferenceItem>(offers);
                Products = new ObservableCollection<AddProductItem>(products);
            });
        }
    }
}
