/*
 * Code-behind for a guest's loyalty window. On activation it binds the guest's details, the point
 * balances and a points input, the promo code entry with coloured statuses, and four toggle
 * buttons with their commands. It also hosts two child views: one built from TagsVM and one for
 * the current page of the view model's own Router. ToView resolves a child view through
 * ViewLocator each time TagsVM or the router's current view model changes. The load command runs
 * last, once every subscription is in place.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for LoyaltyView.xaml
    /// </summary>
    public partial class LoyaltyView : UserControl, IViewFor<LoyaltyViewModel>
    {
        public LoyaltyView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // A false WindowVisible collapses the control rather than hiding it, so it takes
                // up no layout space.
                this.OneWayBind(ViewModel, vm => vm.WindowVisible, v => v.Visibility,
                    visible => visible ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.FirstName, v => v.FirstNameText.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.MiddleName, v => v.MiddleNameText.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.BirthDay, v => v.BirthDayText.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Phone, v => v.PhoneText.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Card, v => v.CardText.Text).DisposeWith(disposable);
                // Each amount is shown after a fixed caption; max and applied points follow the
                // same pattern.
                this.OneWayBind(ViewModel, vm => vm.PointsBalance, v => v.PointsBalanceText.Text, points => $"Баланс: {points}").DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.MaxPoints, v => v.MaxPointsText.Text, points => $"Можно списать: {points}").DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.AppliedPoints, v => v.AppliedPointsText.Text, points => $"Списано: {points}").DisposeWith(disposable);
                // This binding is two-way with converters. Points are shown with ToString, and
                // typed text goes back through decimal.TryParse using the current culture. Text
                // that does not parse, such as "" or "12a", keeps the current ViewModel.Points, so
                // an invalid entry never reaches the view model, while "150" sets Points to 150.
                this.Bind(ViewModel, vm => vm.Points, v => v.PointsInput.Text,
                    points => points.ToString(), text => decimal.TryParse(text, out var points) ? points : ViewModel.Points).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.PointsStatusText, v => v.PointsStatusText.Text).DisposeWith(disposable);
                // The points status colour is a dynamic resource: Hidden uses the default brush,
                // and any other state uses the brush named after it.
                this.WhenAnyValue(v => v.ViewModel.PointsState)
                    .Subscribe(state => PointsStatusText.SetResourceReference(TextBlock.ForegroundProperty,
                        state == StatusPanelState.Hidden ? "ForegroundBrush" : state + "Brush"))
                    .DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.OrderCoupon, v => v.OrderCouponText.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.Promocode, v => v.PromocodeInput.Text).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.PromoCodeStatusText, v => v.PromocodeStatusText.Text).DisposeWith(disposable);
                // The promo status colour works the same way, keyed by PromocodeState.
                this.WhenAnyValue(v => v.ViewModel.PromocodeState)
                    .Subscribe(state => PromocodeStatusText.SetResourceReference(TextBlock.ForegroundProperty,
                        state == StatusPanelState.Hidden ? "ForegroundBrush" : state + "Brush"))
                    .DisposeWith(disposable);
                // The checked state of the four toggles comes one-way from the IsShow flags, so
                // the highlight reflects the view model's choice rather than the raw click.
                this.OneWayBind(ViewModel, vm => vm.IsShowOffers, v => v.ShowOffersButton.IsChecked).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.IsShowOrdersHistory, v => v.ShowOrdersHistoryButton.IsChecked).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.IsShowPointsHistory, v => v.ShowPointsHistoryButton.IsChecked).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.IsShowPrivilege, v => v.ShowPrivilegeButton.IsChecked).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ApplyPointsCommand, v => v.ApplyPointsButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ApplyPromocodeCommand, v => v.ApplyPromocodeButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ShowOffersCommand, v => v.ShowOffersButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ShowOrdersHistoryCommand, v => v.ShowOrdersHistoryButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ShowPointsHistoryCommand, v => v.ShowPointsHistoryButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ShowPrivilegeCommand, v => v.ShowPrivilegeButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disposable);
                // теги гостя и история/предложения (Router окна лояльности) - через их представления
                this.WhenAnyValue(v => v.ViewModel.TagsVM)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(vm => TagsHost.Content = ToView(vm))
                    .DisposeWith(disposable);
                // WhenAnyObservable follows the Router's CurrentViewModel stream and switches to
                // the new stream if ViewModel or Router is replaced. On each navigation,
                // RouterHost gets a freshly resolved view on the UI thread.
                this.WhenAnyObservable(v => v.ViewModel.Router.CurrentViewModel)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(vm => RouterHost.Content = ToView(vm))
                    .DisposeWith(disposable);
                // The load runs after all subscriptions, so values it produces reach controls that
                // are already bound.
                ViewModel.LoadCommand.Execute().Subscribe();
            });
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// Turns a view model into content for a host control. Null returns null, which empties the
        /// host; otherwise ViewLocator picks the view registered for the view model.
        /// </summary>
        private static object ToView(object viewModel)
        {
            if (viewModel == null)
            {
                return null;
            }

            var view = ViewLocator.Current.ResolveView(viewModel);
            // ViewModel is set before the view goes into the host, because child views such as
            // TagsView dereference it as soon as they activate.
            view.ViewModel = viewModel;
            return view;
        }

        /// <summary>
        /// The dependency property backing lets the WhenAnyValue and WhenAnyObservable chains above
        /// react when the view model is swapped.
        /// </summary>
        public LoyaltyViewModel ViewModel
        {
            get => (LoyaltyViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A view model of any other type fails the cast.
            set => ViewModel = (LoyaltyViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(LoyaltyViewModel),
                typeof(LoyaltyView));
    }
}
