/*
 * Shows a dish name and price with a button whose command comes from the control's own view model.
 * The Product dependency property is copied into that view model, and the bindings live only while
 * the control is activated.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Plugin.App.Models.SailPlay;
using Plugin.Sdk.Wpf.Services;
using ReactiveUI;
using Splat;

namespace Plugin.App.Wpf.Controls
{
    /// <summary>
    /// Кнопка добавления блюда в заказ
    /// </summary>
    public partial class AddProductButton : UserControl, IViewFor<AddProductButtonViewModel>
    {
        public AddProductButton()
        {
            InitializeComponent();
            // Created before the bindings and before any Product value can arrive, because the
            // Product change callback writes into this view model.
            ViewModel = new AddProductButtonViewModel(this);

            this.WhenActivated(disposable =>
            {
                this.OneWayBind(ViewModel, vm => vm.Product.Name, v => v.NameText.Text).DisposeWith(disposable);
                // Shown with two decimals, e.g. 12.5 as 12.50, using the current culture's
                // separator.
                this.OneWayBind(ViewModel, vm => vm.Product.Price, v => v.PriceText.Text, price => price.ToString("0.00")).DisposeWith(disposable);
                this.BindCommand(ViewModel, vm => vm.AddProductCommand, v => v.AddButton).DisposeWith(disposable);
            });
            // Applies the theme only when ResourceService resolves; otherwise the resources are
            // left as they are.
            Locator.Current?.GetService<ResourceService>()?.SetTheme(Resources);
        }

        /// <summary>
        /// Блюдо, которое добавляет кнопка
        /// </summary>
        public AddProductItem Product
        {
            get => (AddProductItem) GetValue(ProductProperty);
            set => SetValue(ProductProperty, value);
        }

        /// <summary>
        /// The callback fires only when the value changes. A view model assigned later through
        /// ViewModel gets the current Product only on the next change.
        /// </summary>
        public static readonly DependencyProperty ProductProperty =
            DependencyProperty.Register("Product", typeof(AddProductItem),
                typeof(AddProductButton),
                new PropertyMetadata(null, (d, e) => ((AddProductButton) d).ViewModel.Product = (AddProductItem) e.NewValue));

        public AddProductButtonViewModel ViewModel
        {
            get => (AddProductButtonViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException here.
            set => ViewModel = (AddProductButtonViewModel) value;
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(AddProductButtonViewModel),
                typeof(AddProductButton));
    }
}
