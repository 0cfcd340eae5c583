using System;

namespace Datasuite.Services.NotificationService
{
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error
    }

    /// <summary>Shows short messages (toasts) to the user.</summary>
    public interface INotificationService
    {
        void ShowInformation(string message);
        void ShowSuccess(string message);
        void ShowWarning(string message);
        void ShowError(string message);

        /// <summary>A success message that runs onClick when clicked.</summary>
        void ShowClickSuccess(string message, string subMessage, Action<ClickNotification> onClick);

        /// <summary>The update message; it stays until clicked or cleared.</summary>
        void PushUpdate(string message, string subMessage, Action<ClickNotification> onClick);

        void ClearUpdateNotification();
    }
}
