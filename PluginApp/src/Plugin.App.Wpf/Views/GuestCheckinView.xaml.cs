/*
 * Code-behind for the check-in screen where a guest is identified by a phone number or card typed
 * by hand. On activation it binds a coloured status message, enables or disables the manual input
 * panel from the view model, binds the phone and card boxes both ways, and wires back and
 * continue. Unlike most neighbouring screens, it starts no load command.
 */
using System;
using System.Reactive.Disposables;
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
    /// Interaction logic for GuestCheckinView.xaml
    /// </summary>
    public partial class GuestCheckinView : UserControl, IViewFor<GuestCheckinViewModel>
    {
        public GuestCheckinView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusText.Text).DisposeWith(disposable);
                // The foreground is a dynamic reference: Hidden uses the default foreground brush,
                // and other states use a key derived from the state's name.
                this.WhenAnyValue(v => v.ViewModel.PanelState)
                    .Subscribe(state => StatusText.SetResourceReference(TextBlock.ForegroundProperty,
                        state == StatusPanelState.Hidden ? "ForegroundBrush" : state + "Brush"))
                    .DisposeWith(disposable);
                // When IsAcceptManualCheckIn is false, the whole panel is disabled, including both
                // inputs.
                this.OneWayBind(ViewModel, vm => vm.IsAcceptManualCheckIn, v => v.ManualInputPanel.IsEnabled).DisposeWith(disposable);
                // Both bindings are two-way, so the view model reads what is typed and can also
                // set or reset the fields.
                this.Bind(ViewModel, vm => vm.Phone, v => v.PhoneInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, vm => vm.Card, v => v.CardInput.Text).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.BackCommand, v => v.BackButton).DisposeWith(disposable);
                // The command's CanExecute also controls whether this button is enabled.
                this.BindCommand(ViewModel, vm => vm.ContinueCommand, v => v.ContinueButton).DisposeWith(disposable);
            });
            // The theme is set up on this control's resources once, after InitializeComponent has
            // created them.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        public GuestCheckinViewModel ViewModel
        {
            get => (GuestCheckinViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws for a non-matching type.
            set => ViewModel = (GuestCheckinViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(GuestCheckinViewModel),
                typeof(GuestCheckinView));
    }
}
