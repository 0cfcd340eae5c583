/*
 * Builds the visual of one click toast from a ClickNotification. The message is a white line that
 * wraps at 300 pixels, with an optional sub-message line under it. Both sit in a padded panel
 * inside a border, and BackgroundOf picks the border's colour from the notification type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ToastNotifications.Core;

namespace Datasuite.Services.NotificationService
{
    /// <summary>
    /// The toast of a ClickNotification: its message, with the sub-message under it when there is
    /// one, on a background coloured by the notification type.
    /// </summary>
    public class ClickNotificationDisplayPart : NotificationDisplayPart
    {
        public ClickNotificationDisplayPart(ClickNotification notification)
        {
            Notification = notification;
            DataContext = notification;
            Text = new TextBlock { Text = notification.Message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
            var subText = new TextBlock { Foreground = Brushes.White };
            // The sub-text is bound to SubMessage through the DataContext set above instead of
            // copied, so it can follow later changes to that property.
            subText.SetBinding(TextBlock.TextProperty, new Binding(nameof(ClickNotification.SubMessage)));
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(Text);
            // Only a SubMessage equal to "()" leaves the sub-text out of the panel.
            if (notification.SubMessage != "()") panel.Children.Add(subText);
            Content = new Border { Child = panel, Margin = new Thickness(2), Background = BackgroundOf(notification.NotificationType) };
        }

        public TextBlock Text { get; }

        private static Brush BackgroundOf(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Success: return Brushes.SeaGreen;
                case NotificationType.Warning: return Brushes.DarkOrange;
                case NotificationType.Error: return Brushes.Firebrick;
                default: return Brushes.SteelBlue;
            }
        }
    }
}
