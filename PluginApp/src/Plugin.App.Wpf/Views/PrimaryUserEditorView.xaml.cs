/*
 * Code-behind for an editor of a guest's phone number, SMS pin code and card. All three inputs
 * bind both ways, and EditorMode decides which of the two create buttons is visible, so the same
 * view serves both guest registration and issuing a new card. Four buttons are wired to commands:
 * send SMS code, back, create guest and create new card.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Enums;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for PrimaryUserEditorView.xaml
    /// </summary>
    public partial class PrimaryUserEditorView : UserControl, IViewFor<PrimaryUserEditorViewModel>
    {
        public PrimaryUserEditorView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // The bindings are two-way, so the view model sees each edit and its own
                // assignments show up in the boxes.
                this.Bind(ViewModel, vm => vm.Phone, v => v.PhoneInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.PinCode, v => v.PinCodeInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.Card, v => v.CardInput.Text).DisposeWith(disposable);
                // In Registration mode only the create-guest button is visible, and in NewCard
                // mode only the create-card button is. Any other mode collapses both buttons.
                this.OneWayBind(ViewModel, vm => vm.EditorMode, v => v.CreateGuestButton.Visibility,
                    mode => mode == PrimaryUserEditorMode.Registration ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
                this.OneWayBind(ViewModel, vm => vm.EditorMode, v => v.CreateNewCardButton.Visibility,
                    mode => mode == PrimaryUserEditorMode.NewCard ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposable);
                // Each command's CanExecute also enables or disables its button.
                this.BindCommand(ViewModel, vm => vm.SendSmsCodeCommand, v => v.SendSmsCodeButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CreateGuestCommand, v => v.CreateGuestButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CreateNewCardCommand, v => v.CreateNewCardButton).DisposeWith(disposable);
            });
            // The theme goes onto this control's resources once, after InitializeComponent.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The value is stored in a dependency property so that the EditorMode visibility bindings
        /// re-run when the view model changes.
        /// </summary>
        public PrimaryUserEditorViewModel ViewModel
        {
            get => (PrimaryUserEditorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast fails for a view model of another type.
            set => ViewModel = (PrimaryUserEditorViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(PrimaryUserEditorViewModel),
                typeof(PrimaryUserEditorView));
    }
}
