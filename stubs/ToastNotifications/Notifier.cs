// Stand-in for the ToastNotifications package: shows notification display parts in a small
// topmost window at the bottom right of the screen. Only the members Datasuite calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToastNotifications.Core;

namespace ToastNotifications.Core
{
    public interface INotification
    {
        NotificationDisplayPart DisplayPart { get; }
        void Bind(Action<INotification> closeAction);
        void Close();
    }

    public class MessageOptions
    {
        public double? FontSize { get; set; }
    }

    /// <summary>The control that shows one notification.</summary>
    public class NotificationDisplayPart : UserControl
    {
        public INotification Notification { get; protected set; }
    }
}

namespace ToastNotifications
{
    public class Notifier
    {
        private StackPanel _panel;
        private Window _window;

        /// <summary>Shows the notification; it closes after the lifetime, or stays until closed when there is none.</summary>
        public void Notify(Func<INotification> createNotification, TimeSpan? lifetime)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(() =>
            {
                var notification = createNotification();
                EnsureWindow();
                var part = notification.DisplayPart;
                notification.Bind(n => _panel.Children.Remove(n.DisplayPart));
                _panel.Children.Add(part);
                _window.Show();
                if (lifetime.HasValue)
                {
                    var timer = new DispatcherTimer { Interval = lifetime.Value };
                    timer.Tick += (s, e) =>
                    {
                        timer.Stop();
                        notification.Close();
                    };
                    timer.Start();
                }
            });
        }

        private void EnsureWindow()
        {
            if (_window != null) return;
            _panel = new StackPanel();
            _window = new Window
            {
                Content = _panel, WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false,
                Topmost = true, ShowActivated = false, SizeToContent = SizeToContent.WidthAndHeight
            };
            _window.SizeChanged += (s, e) =>
            {
                _window.Left = SystemParameters.WorkArea.Right - _window.ActualWidth - 10;
                _window.Top = SystemParameters.WorkArea.Bottom - _window.ActualHeight - 10;
            };
        }
    }
}
