/*
 * WPF view for choosing modifiers: it shows the view model's modifier list, keeps the min, max and
 * added counts in sync with their text fields, and wires the back and add-to-order buttons to
 * commands. The bindings exist only while the view is active and are disposed on deactivation.
 * ViewModel is stored in a dependency property.
 */
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ModifyChangeView.xaml
    /// </summary>
    public partial class ModifyChangeView : UserControl, IViewFor<ModifyChangeViewModel>
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ModifyChangeView()
        {
            InitializeComponent();

            // Each binding is added to the activation disposable, so it is torn down when the view
            // deactivates and rebuilt on the next activation.
            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.ModifyItems, v => v.ModifyList.ItemsSource).DisposeWith(disposable);
                // Two-way: edits in the text field flow back into MinModifyCount, and the same
                // holds for the next two counts.
                this.Bind(ViewModel, vm => vm.MinModifyCount, v => v.MinCountTextControl.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.MaxModifyCount, v => v.MaxCountTextControl.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.AddedModifyCount, v => v.AddedCountTextControl.Text).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.BackNavigateCommand, v => v.BackNavigateButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.AddModifyToOrderCommand, v => v.AddModifyToOrderButton).DisposeWith(disposable);
            });
            // Null-conditional calls skip theming silently if the locator or ResourceService is
            // missing.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }
        
        public ModifyChangeViewModel ViewModel
        {
            get => (ModifyChangeViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }
        
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ModifyChangeViewModel) value;
        }
        
        /// <summary>
        /// Backing store for ViewModel, so WPF bindings and styles can set and observe it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ModifyChangeViewModel),
                typeof(ModifyChangeView));
    }
}
