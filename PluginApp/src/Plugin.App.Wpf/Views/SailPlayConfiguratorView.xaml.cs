/*
 * Settings form for the SailPlay connection and plugin options. It covers the server, pin code,
 * store department id and key, card number length range, a tag list and four check boxes. Every
 * field is bound two-way during activation, so edits reach the view model as they are made and the
 * view itself stores nothing. Only Close and Save are wired to commands, and nothing is loaded
 * here, so the fields start from the values the view model already holds.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SailPlayConfiguratorView.xaml
    /// </summary>
    public partial class SailPlayConfiguratorView : UserControl, IViewFor<SailPlayConfiguratorViewModel>
    {
        public SailPlayConfiguratorView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.Bind(ViewModel, vm => vm.Server, v => v.ServerInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.PinCode, v => v.PinCodeInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.StoreDepartmentId, v => v.StoreDepartmentIdInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.StoreDepartmentKey, v => v.StoreDepartmentKeyInput.Text).DisposeWith(disposable);
                // The range and the tag list are edited as free text in text boxes.
                this.Bind(ViewModel, vm => vm.RangeCountCharCardNumber, v => v.RangeCountCharCardNumberInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.TagsList, v => v.TagsListInput.Text).DisposeWith(disposable);
                // The check boxes bind IsChecked both ways, so ticking a box updates the matching
                // flag at once.
                this.Bind(ViewModel, vm => vm.IsBonusesUse, v => v.IsBonusesUseCheck.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.PrintAdditionalInformation, v => v.PrintAdditionalInformationCheck.IsChecked).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.AutoShowLoyalty, v => v.AutoShowLoyaltyCheck.IsChecked).DisposeWith(disposable);
                // This view calls SetTheme only in its constructor, so ticking DarkMode does not
                // re-theme the open form from here.
                this.Bind(ViewModel, vm => vm.DarkMode, v => v.DarkModeCheck.IsChecked).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disposable);
                // SaveConfigCommand's CanExecute decides whether Save is enabled.
                this.BindCommand(ViewModel, vm => vm.SaveConfigCommand, v => v.SaveButton).DisposeWith(disposable);
            });
            // Theming runs once per construction, and only when a ResourceService is registered.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// A dependency property backs the view model for the bindings above.
        /// </summary>
        public SailPlayConfiguratorViewModel ViewModel
        {
            get => (SailPlayConfiguratorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws for any other type.
            set => ViewModel = (SailPlayConfiguratorViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(SailPlayConfiguratorViewModel),
                typeof(SailPlayConfiguratorView));
    }
}
