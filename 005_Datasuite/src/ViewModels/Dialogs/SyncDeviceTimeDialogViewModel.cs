/*
 * Shows a live clock in the configured time zone for a device-time sync dialog. The constructor
 * resolves the IANA zone name and starts a DispatcherTimer. On each tick the current UTC time is
 * converted into LocalTime, which notifies the view.
 */
using MitaTix.Shared.Entities.Localization;
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Datasuite.ViewModels.Dialogs
{
    public class SyncDeviceTimeDialogViewModel : INotifyPropertyChanged
    {
        public SyncDeviceTimeDialogViewModel()
        {
            // Falls back to the system's own zone only when the setting is null.
            string ianaTimeZoneName = Properties.Settings.Default.IanaTimeZoneName ?? DateTimeHelper.GetLocalSystemIanaTimeZoneName();

            _timeZone = new DateTimeHelper(ianaTimeZoneName);
            // Ticks five times a second, so the shown seconds lag the real ones by at most about
            // 200 ms. It runs until Stop, which the dialog's opener calls once the dialog closed.
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            // The handler runs on the dispatcher of the thread that created the timer, so
            // LocalTime changes on that thread.
            _timer.Tick += timer_Tick;
            _timer.Start();
        }

        public void Stop() => _timer.Stop();

        void timer_Tick(object sender, EventArgs e)
        {
            LocalTime = _timeZone.LocalizeDateTime(DateTime.UtcNow);
        }

        private DateTime localTime;
        private readonly DateTimeHelper _timeZone;
        private readonly DispatcherTimer _timer;

        public DateTime LocalTime
        {
            get { return localTime; }
            set
            {
                // UtcNow moves between ticks, so nearly every tick passes this check and raises
                // the event.
                if (DateTime.Equals(localTime, value))
                {
                    return;
                }

                localTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LocalTime)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
