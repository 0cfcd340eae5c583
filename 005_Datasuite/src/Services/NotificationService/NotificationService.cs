/*
 * Sends every toast through one private Show method. Show wraps the text in a ClickNotification,
 * passes it to a single Notifier and hooks a left click that closes the toast and then runs the
 * caller's action. The four plain methods and ShowClickSuccess pass a five-second lifetime.
 * PushUpdate passes none and keeps its toast in _updateNotification. Each PushUpdate closes the
 * previous update toast before showing the new one, and ClearUpdateNotification closes it on
 * request.
 */
using System;
using Datasuite.Views.Navigation;
using ToastNotifications;

namespace Datasuite.Services.NotificationService
{
    /// <summary>
    /// Shows the program's toasts. Plain messages close after a few seconds; a clicked message runs
    /// its action and closes.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private static readonly TimeSpan Lifetime = TimeSpan.FromSeconds(5);
        private readonly IViewNavigationService _navigationService;
        private readonly Notifier _notifier = new Notifier();
        private ClickNotification _updateNotification;

        public NotificationService(IViewNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void ShowInformation(string message) => Show(message, null, NotificationType.Information, null, Lifetime);

        public void ShowSuccess(string message) => Show(message, null, NotificationType.Success, null, Lifetime);

        public void ShowWarning(string message) => Show(message, null, NotificationType.Warning, null, Lifetime);

        public void ShowError(string message) => Show(message, null, NotificationType.Error, null, Lifetime);

        public void ShowClickSuccess(string message, string subMessage, Action<ClickNotification> onClick) =>
            Show(message, subMessage, NotificationType.Success, onClick, Lifetime);

        public void PushUpdate(string message, string subMessage, Action<ClickNotification> onClick)
        {
            ClearUpdateNotification();
            _updateNotification = Show(message, subMessage, NotificationType.Information, onClick, null);
        }

        public void ClearUpdateNotification()
        {
            _updateNotification?.Close();
            // The field is reset after closing, so a second clear closes nothing.
            _updateNotification = null;
        }

        private ClickNotification Show(string message, string subMessage, NotificationType type, Action<ClickNotification> onClick, TimeSpan? lifetime)
        {
            var notification = new ClickNotification(message, subMessage, type);
            _notifier.Notify(() =>
            {
                // The handler is attached inside the factory that the Notifier calls. Close runs
                // before onClick, so the action starts after the toast has been asked to close.
                notification.DisplayPart.MouseLeftButtonUp += (sender, args) =>
                {
                    notification.Close();
                    onClick?.Invoke(notification);
                };
                return notification;
            }, lifetime);
            return notification;
        }
    }
}
