/*
 * Forwards the first event of a burst to eventDelegate and drops the following ones until
 * delayInMs passes with no new event. Callers subscribe the OnDelay delegate, which fits WMI
 * EventArrived events. Every call restarts the timer, so a steady stream with gaps shorter than
 * the delay is forwarded only once. The timer's Elapsed handler then re-arms forwarding.
 */
using System;
using System.Management;
using System.Timers;

// ReSharper disable once CheckNamespace
namespace Garviza.IO.Util
{
    public class FilterEventHandler
    {
        private readonly Timer _tDelay = new Timer();
        private readonly EventHandler _eventDelegate;
        public EventArrivedEventHandler OnDelay;
        private object _sender;
        private EventArgs _e;
        private bool _isFilteringActive;

        public FilterEventHandler(int delayInMs, EventHandler eventDelegate)
        {
            _isFilteringActive = false;
            _tDelay.Interval = delayInMs;
            _tDelay.Elapsed += StopFiltering;
            _eventDelegate = eventDelegate;
            OnDelay = Register;
        }

        private void StopFiltering(object sender, EventArgs e)
        {
            _tDelay.Stop();
            _isFilteringActive = false;
        }

        private void Register(object sender, EventArgs e)
        {
            _sender = sender;
            _e = e;

            if (!_isFilteringActive)
            {
                _isFilteringActive = true;
                _eventDelegate?.Invoke(_sender, _e);
            }

            // Stop then Start restarts the countdown from zero, so the quiet period is measured
            // from the latest event.
            _tDelay.Stop();
            _tDelay.Start();
        }
    }
}
