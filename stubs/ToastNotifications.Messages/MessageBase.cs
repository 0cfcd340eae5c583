// Stand-in for ToastNotifications.Messages: the message base class that Datasuite's click
// notification derives from.
using System;
using ToastNotifications.Core;

namespace ToastNotifications.Messages.Core
{
    public abstract class MessageBase<TDisplayPart> : INotification where TDisplayPart : NotificationDisplayPart
    {
        private readonly MessageOptions _options;
        private TDisplayPart _displayPart;
        private Action<INotification> _closeAction;

        protected MessageBase(string message, MessageOptions options)
        {
            Message = message;
            _options = options;
        }

        public string Message { get; }

        public NotificationDisplayPart DisplayPart
        {
            get
            {
                if (_displayPart == null)
                {
                    _displayPart = CreateDisplayPart();
                    UpdateDisplayOptions(_displayPart, _options);
                }
                return _displayPart;
            }
        }

        public void Bind(Action<INotification> closeAction) => _closeAction = closeAction;

        public void Close() => _closeAction?.Invoke(this);

        protected abstract TDisplayPart CreateDisplayPart();

        protected abstract void UpdateDisplayOptions(TDisplayPart displayPart, MessageOptions options);
    }
}
