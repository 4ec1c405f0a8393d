/*
 * Code-behind that binds the view model's Rows one-way into a single list during activation. It
 * defines no commands and loads nothing, so rows must already be in the view model; the theme is
 * applied once in the constructor.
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
    /// Interaction logic for PointsHistoryView.xaml
    /// </summary>
    public partial class PointsHistoryView : UserControl, IViewFor<PointsHistoryViewModel>
    {
        public PointsHistoryView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The binding is disposed on deactivation and recreated on the next activation.
                this.OneWayBind(ViewModel, vm => vm.Rows, v => v.RowsList.ItemsSource).DisposeWith(disposable);
            });
            // Nothing is themed if no ResourceService is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The backing dependency property raises change notifications for the binding.
        /// </summary>
        public PointsHistoryViewModel ViewModel
        {
            get => (PointsHistoryViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Any type other than PointsHistoryViewModel throws here.
            set => ViewModel = (PointsHistoryViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(PointsHistoryViewModel),
                typeof(PointsHistoryView));
    }
}
