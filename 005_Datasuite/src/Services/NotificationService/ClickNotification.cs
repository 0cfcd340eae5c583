/*
 * A toast message that carries a notification type and a secondary message next to its main text,
 * and reports changes of both through its own PropertyChanged event. Its display part is built
 * from the message itself, and only a font size set in the options is passed on to it.
 */
using System;
using System.ComponentModel;
using ToastNotifications.Core;
using ToastNotifications.Messages.Core;

namespace Datasuite.Services.NotificationService
{
    public class ClickNotification : MessageBase<ClickNotificationDisplayPart>, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Uses default message options.
        /// </summary>
        public ClickNotification(string message, string subMessage, NotificationType notificationType) : this(message, subMessage, notificationType, new MessageOptions())
        {
        }

        public ClickNotification(string message, string subMessage, NotificationType notificationType, MessageOptions options) : base(message, options)
        {
            SubMessage = subMessage;
            NotificationType = notificationType;
        }

        public string SubMessage
        {
            // The stored text comes back wrapped in parentheses, so a null sub-message reads as
            // "()".
            get => "(" + _subMessage + ")";
            set
            {
                // Ordinal comparison; an equal value raises no change event.
                if (String.Equals(_subMessage, value, StringComparison.Ordinal)) return;
                _subMessage = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubMessage)));
            }
        }

        public NotificationType NotificationType
        {
            get => _notificationType;
            set
            {
                if (_notificationType == value) return;
                _notificationType = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(NotificationType)));
            }
        }

        protected override ClickNotificationDisplayPart CreateDisplayPart()
        {
            return new ClickNotificationDisplayPart(this);
        }

        protected override void UpdateDisplayOptions(ClickNotificationDisplayPart displayPart, MessageOptions options)
        {
            // Only the font size is applied, and only when the options set one.
            if (options.FontSize.HasValue) displayPart.Text.FontSize = options.FontSize.Value;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Declared with new, so it hides any base member of this name and raises this class's
        /// PropertyChanged.
        /// </summary>
        protected new void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #region privates

        private string _subMessage;
        private NotificationType _notificationType;

        #endregion
    }
}
