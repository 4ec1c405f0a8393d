/*
 * Code-behind for a compact tag list. On each activation it binds the tags, wires the edit button
 * and runs the tag load; the theme is applied once in the constructor.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Wpf.ViewModels.Loyalty;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Views
{
    /// <summary>
    /// Interaction logic for TagsView.xaml
    /// </summary>
    public partial class TagsView : UserControl, IViewFor<TagsViewModel>
    {
        public TagsView()
        {
            InitializeComponent();

            this.WhenActivated(disposable =>
            {
                // ObserveOn comes before BindTo so that ItemsSource is only set on the UI thread.
                this.WhenAnyValue(v => v.ViewModel.Tags).ObserveOn(RxApp.MainThreadScheduler)
                    .BindTo(this, v => v.TagsList.ItemsSource).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.OpenTagsEditCommand, v => v.OpenTagsEditButton).DisposeWith(disposable);
                // This Subscribe is what starts the load. It runs after the binding, so loaded
                // tags reach the list, and it repeats on every activation; ViewModel must be set
                // by then.
                ViewModel.LoadTagsCommand.Execute().Subscribe();
            });
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// The value is held in a dependency property so the WhenAnyValue chain sees assignments.
        /// </summary>
        public TagsViewModel ViewModel
        {
            get => (TagsViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A view model of another type makes the cast throw.
            set => ViewModel = (TagsViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(TagsViewModel),
                typeof(TagsView));
    }
}
