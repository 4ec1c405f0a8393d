/*
 * Builds in code a centred, always-on-top window with a bold title, a wrapped message and one
 * button that closes it. The theme comes from ResourceService when the plugin container has one
 * registered.
 */
using System.Windows;
using System.Windows.Controls;
using Autofac;
using Plugin.Sdk.Wpf.Commands;
using Plugin.Sdk.Wpf.Services;

namespace Plugin.Sdk.Wpf.Views
{
    /// <summary>
    /// Окно с сообщением и одной кнопкой
    /// </summary>
    internal sealed class NotificationWindow : Window
    {
        public NotificationWindow(string title, string message, string btnMessage)
        {
            Title = title;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            // With SizeToContent the window grows to fit its text, so this cap makes long messages
            // wrap instead of widening the window.
            MaxWidth = 600;
            // Merged before the brush references below so they can resolve; with no container or
            // service the brushes stay unset.
            PluginContext.Container?.ResolveOptional<ResourceService>()?.SetTheme(Resources);
            SetResourceReference(BackgroundProperty, "BackgroundBrush");
            SetResourceReference(ForegroundProperty, "ForegroundBrush");

            // IsDefault and IsCancel are both set, so Enter and Escape each press this button and
            // close the window.
            var button = new Button
            {
                Content = btnMessage,
                Command = new RelayCommand(Close),
                IsDefault = true,
                IsCancel = true,
                MinWidth = 120,
                Margin = new Thickness(0, 16, 0, 0),
                Padding = new Thickness(16, 8, 16, 8),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            Content = new StackPanel
            {
                Margin = new Thickness(24),
                Children =
                {
                    new TextBlock { Text = title, FontSize = 20, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = message, FontSize = 16, Margin = new Thickness(0, 12, 0, 0), TextWrapping = TextWrapping.Wrap },
                    button
                }
            };
        }
    }
}
