/*
 * Code-behind for a ReactiveUI user control that offers a set of action buttons above a coloured
 * status line. On each activation it does four things: binds the status text, recolours that text
 * whenever PanelState changes, wires six buttons to view model commands and starts the load
 * command. Every binding is added to the activation's disposable, so it is torn down when the view
 * deactivates. Theming happens once, in the constructor, on the control's own resource dictionary.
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
    /// Interaction logic for ActionChoiceView.xaml
    /// </summary>
    public partial class ActionChoiceView : UserControl, IViewFor<ActionChoiceViewModel>
    {
        public ActionChoiceView()
        {
            // This must run first, because it creates the named elements used in the activation
            // block and the Resources dictionary passed to SetTheme.
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.StatusMessage, v => v.StatusText.Text).DisposeWith(disposable);
                // SetResourceReference makes a dynamic reference, so the colour follows later
                // theme changes. Hidden uses the ordinary "ForegroundBrush", and any other state
                // uses a key built from its enum name, so a state named X looks up "XBrush".
                this.WhenAnyValue(v => v.ViewModel.PanelState)
                    .Subscribe(state => StatusText.SetResourceReference(TextBlock.ForegroundProperty,
                        state == StatusPanelState.Hidden ? "ForegroundBrush" : state + "Brush"))
                    .DisposeWith(disposable);
                // Each BindCommand also lets the command's CanExecute drive the button's enabled
                // state.
                this.BindCommand(ViewModel, vm => vm.GuestCheckinCommand, v => v.GuestCheckinButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.GuestRegistrationCommand, v => v.GuestRegistrationButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.IssueGuestCardCommand, v => v.IssueGuestCardButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.AnonymousPromoCodeCommand, v => v.AnonymousPromoCodeButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.ToPayCommand, v => v.ToPayButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.CloseCommand, v => v.CloseButton).DisposeWith(disposable);
                // Execute returns a cold observable, so this Subscribe is what actually runs the
                // load. It runs again on every re-activation, and ViewModel must already be set,
                // since it is dereferenced directly.
                ViewModel.LoadCommand.Execute().Subscribe();
            });
            // The null-conditional calls skip theming when the locator or a ResourceService
            // registration is missing.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The property is backed by a dependency property, so assignments raise the change
        /// notifications that the WhenAnyValue and bind chains above rely on.
        /// </summary>
        public ActionChoiceViewModel ViewModel
        {
            get => (ActionChoiceViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // An object of another type throws InvalidCastException here, while null is passed
            // through unchanged.
            set => ViewModel = (ActionChoiceViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(ActionChoiceViewModel),
                typeof(ActionChoiceView));
    }
}
