/*
 * Code-behind that shows the view model's Privileges in one list, bound one-way while the view is
 * active. It has no commands or loading, and the theme is applied once when the control is built.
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
    /// Interaction logic for UserPrivilegeView.xaml
    /// </summary>
    public partial class UserPrivilegeView : UserControl, IViewFor<UserPrivilegeViewModel>
    {
        public UserPrivilegeView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The collection is shown as given; a notifying collection updates in place, and
                // replacing Privileges rebinds the list.
                this.OneWayBind(ViewModel, vm => vm.Privileges, v => v.PrivilegesList.ItemsSource).DisposeWith(disposable);
            });
            // Theming is skipped if the locator has no ResourceService.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The dependency property backing lets the binding follow view model changes.
        /// </summary>
        public UserPrivilegeViewModel ViewModel
        {
            get => (UserPrivilegeViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws for a mismatched type.
            set => ViewModel = (UserPrivilegeViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(UserPrivilegeViewModel),
                typeof(UserPrivilegeView));
    }
}
