/*
 * Code-behind for editing a guest's tags. One list shows all tags and another shows the selected
 * ones, and Cancel and Save go to view model commands. No load runs here, so both lists come from
 * the view model as it is handed in.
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
    /// Interaction logic for TagsEditView.xaml
    /// </summary>
    public partial class TagsEditView : UserControl, IViewFor<TagsEditViewModel>
    {
        public TagsEditView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // Both list bindings are one-way; the view never writes back to Tags or
                // SelectedTags.
                this.OneWayBind(ViewModel, vm => vm.Tags, v => v.TagsList.ItemsSource).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.SelectedTags, v => v.SelectedTagsList.ItemsSource).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.CancelButton).DisposeWith(disposable);
                // Save's enabled state follows SaveCommand's CanExecute.
                this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton).DisposeWith(disposable);
            });
            // The theme is set once on this control's resources.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The backing dependency property lets the bindings see a replaced view model.
        /// </summary>
        public TagsEditViewModel ViewModel
        {
            get => (TagsEditViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A non-matching object throws on the cast.
            set => ViewModel = (TagsEditViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(TagsEditViewModel),
                typeof(TagsEditView));
    }
}
