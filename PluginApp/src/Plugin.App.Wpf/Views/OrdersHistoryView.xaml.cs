/*
 * Code-behind that lists the view model's Rows one-way while the view is active, with no commands
 * and no loading of its own. It applies the theme to its resources once, when constructed.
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
    /// Interaction logic for OrdersHistoryView.xaml
    /// </summary>
    public partial class OrdersHistoryView : UserControl, IViewFor<OrdersHistoryViewModel>
    {
        public OrdersHistoryView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The list shows the collection as given. Rows added to an observable collection
                // appear in place, and replacing Rows rebinds the list.
                this.OneWayBind(ViewModel, vm => vm.Rows, v => v.RowsList.ItemsSource).DisposeWith(disposable);
            });
            // Theming is skipped when the locator has no ResourceService.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// A dependency property holds the view model so the binding can track changes to it.
        /// </summary>
        public OrdersHistoryViewModel ViewModel
        {
            get => (OrdersHistoryViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws for a non-matching object.
            set => ViewModel = (OrdersHistoryViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(OrdersHistoryViewModel),
                typeof(OrdersHistoryView));
    }
}
