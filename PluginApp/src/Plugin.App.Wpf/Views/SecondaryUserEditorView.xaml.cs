/*
 * WPF editor for a secondary user's name, birth date and gender, with save and close buttons bound
 * to view-model commands. Bindings are created on activation and disposed on deactivation. The
 * view model lives in a dependency property, and the IViewFor.ViewModel setter casts to the
 * concrete type.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;
using Plugin.App.Wpf.ViewModels;
using Plugin.App.Helpers;
using Plugin.Sdk.Exceptions;
using Plugin.Sdk.Wpf.Exceptions;


namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SecondaryUserEditorView.xaml
    /// </summary>
    public partial class SecondaryUserEditorView : UserControl, IViewFor<SecondaryUserEditorViewModel>
    {
        public SecondaryUserEditorView()
        {
            InitializeComponent();
            
            this.WhenActivated(disposable =>
            {
                // The last argument is a signal: the typed text is pushed to BirthDate only when
                // the input loses focus, not on every keystroke.
                this.Bind(ViewModel, x => x.BirthDate, x => x.BirthDateInput.Text,
                    Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => BirthDateInput.LostFocus += h, h => BirthDateInput.LostFocus -= h)).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.FirstName, x => x.FirstNameInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.LastName, x => x.LastNameInput.Text).DisposeWith(disposable);
                this.Bind(ViewModel, x => x.MiddleName, x => x.MiddleNameInput.Text).DisposeWith(disposable);
                // Only the male radio is bound; IsMale follows its checked state.
                this.Bind(ViewModel, x => x.IsMale, x => x.MaleRadio.IsChecked).DisposeWith(disposable);
                // The close button runs NotSaveCommand.
                this.BindCommand(ViewModel, x => x.NotSaveCommand, x => x.CloseButton).DisposeWith(disposable);
                this.BindCommand(ViewModel, x => x.SaveCommand, x => x.SaveButton).DisposeWith(disposable);
            });

            // Theme is applied only if both the locator and ResourceService are available.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        public SecondaryUserEditorViewModel ViewModel
        {
            get => (SecondaryUserEditorViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException here.
            set => ViewModel = (SecondaryUserEditorViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(SecondaryUserEditorViewModel),
                typeof(SecondaryUserEditorView));

        /// <summary>
        /// The body is empty, so handling the Loaded event has no effect.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
