/*
 * Builds a caption above a text box in code and binds both to this control's own dependency
 * properties, so Text and Description can be set or bound from XAML like any other property. Text
 * binds two-way by default, so a binding on Text carries typed text back to its source without
 * setting Mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// Поле ввода с подписью
    /// </summary>
    public class TouchInputWithDescription : UserControl
    {
        /// <summary>
        /// Текст поля (двусторонняя привязка по умолчанию)
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(TouchInputWithDescription),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Подпись поля
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(TouchInputWithDescription),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Конструктор
        /// </summary>
        public TouchInputWithDescription()
        {
            var description = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
            // Source = this binds to the control itself, so the inner binding ignores whatever
            // DataContext the control inherits.
            description.SetBinding(TextBlock.TextProperty, new Binding(nameof(Description)) { Source = this });

            var input = new TextBox { FontSize = 18, Padding = new Thickness(8, 6, 8, 6) };
            // UpdateSourceTrigger.PropertyChanged writes each keystroke to Text at once instead of
            // waiting for the text box to lose focus, so observers of Text see every change.
            input.SetBinding(TextBox.TextProperty, new Binding(nameof(Text))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            // The StackPanel stacks its children vertically, so the caption sits above the input.
            Content = new StackPanel
            {
                Margin = new Thickness(0, 4, 0, 4),
                Children = { description, input }
            };
        }

        /// <summary>
        /// Текст поля
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Подпись поля
        /// </summary>
        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }
    }
}
