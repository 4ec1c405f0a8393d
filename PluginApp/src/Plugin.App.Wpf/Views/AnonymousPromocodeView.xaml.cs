/*
 * Code-behind for the promo code screen. On activation it does the following: shows the order
 * coupon, binds the promo code box both ways, mirrors the promo status text and colours it by
 * PromocodeState, wires apply, back and continue buttons, and finally runs the view model's load
 * command. The bindings live for one activation and are disposed with it. The theme is applied
 * once, at construction.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AnonymousPromocodeView.xaml
    /// </summary>
    public partial class AnonymousPromocodeView : UserControl, IViewFor<AnonymousPromocodeViewModel>
    {
        public AnonymousPromocodeView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.OrderCoupon, v => v.OrderCouponText.Text).DisposeWith(disposable);
                // The binding is two-way, so typing updates Promocode and any value the view model
                // assigns is shown in the box.
                this.Bind(ViewModel, vm => vm.Promocode, v => v.PromocodeInput.Text).DisposeWith(disposable);
                // Updates are moved to the UI scheduler before BindTo writes the TextBlock, so the
                // control is only touched on its own thread whatever thread raised the change.
                this.WhenAnyValue(v => v.ViewModel.PromoCodeStatusText).ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, v => v.PromocodeStatusText.Text).DisposeWith(disposable);
                // This uses the same brush scheme as the other status lines: Hidden maps to
                // "ForegroundBrush", and any other state maps to "<state name>Brush" through a
                // dynamic resource reference.
                this.WhenAnyValue(v => v.ViewModel.PromocodeState)
                    .Subscribe(state => PromocodeStatusText.SetResourceReference(TextBlock.ForegroundProperty,
                        state == StatusPanelState.Hidden ? "ForegroundBrush" : state + "Brush"))
                    .DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ApplyPromocodeCommand, v => v.ApplyPromocodeButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton).DisposeWith(disposable);
                // Subscribing is what starts the cold command, and it is repeated each time the
                // view is activated again.
                ViewModel.LoadCommand.Execute().Subscribe();
            });
            // Theming is skipped when no ResourceService is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// A dependency property stores the value so that WhenAnyValue sees it change.
        /// </summary>
        public AnonymousPromocodeViewModel ViewModel
        {
            get => (AnonymousPromocodeViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A wrong type throws on the cast, and null passes through.
            set => ViewModel = (AnonymousPromocodeViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AnonymousPromocodeViewModel),
                typeof(AnonymousPromocodeView));
    }
}
