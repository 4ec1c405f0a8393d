/*
 * Code-behind that shows two lists, offers and products, each bound one-way from the view model
 * while the view is active. It has no commands and starts no load, so the lists show whatever the
 * view model already holds.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for OffersView.xaml
    /// </summary>
    public partial class OffersView : UserControl, IViewFor<OffersViewModel>
    {
        public OffersView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // ItemsSource takes the collection object itself. A collection that raises change
                // notifications updates the list in place, while assigning a new collection to the
                // property rebinds the list.
                this.OneWayBind(ViewModel, vm => vm.Offers, v => v.OffersList.ItemsSource).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.Products, v => v.ProductsList.ItemsSource).DisposeWith(disposable);
            });
            // The theme is applied once to this control's resources, and only if a ResourceService
            // is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The value is stored in a dependency property so the one-way bindings see it change.
        /// </summary>
        public OffersViewModel ViewModel
        {
            get => (OffersViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (OffersViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(OffersViewModel),
                typeof(OffersView));
    }
}
