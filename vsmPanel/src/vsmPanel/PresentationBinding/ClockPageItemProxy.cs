/*
 * Supplies a clock page item with the current time, its time zone and its display mode as bindable
 * properties. A timer calls OnTimer, which moves Now forward only when the second changes. Each
 * change of Now or of TimeZoneId raises AdjustedTime, and a change of Mode raises ClockMode, so
 * views re-read the derived values.
 */
using System;
using vsmPanel.Base;
using vsmPanel.Lib.Extensions;
using vsmPanel.Dom;
using System.ComponentModel;

namespace vsmPanel.PresentationBinding
{
    public class ClockPageItemProxy : ClockPageItem, ITimerSink
    {
        private DateTime _now;

        internal ClockPageItemProxy(ProxyFactory factory, PanelProxy panel)
            : base(factory, panel)
        {
            Now = Time.Instance.Now;
        }

        public TimeZoneInfo TimeZone
        {
            get
            {
                string timeZoneId = TimeZoneId;

                // A zone id that fails IsVisible or is not found on this machine falls back to
                // TimeZoneInfo.Local.
                if (timeZoneId.IsVisible())
                    try
                    {
                        return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
                    }
                    catch (TimeZoneNotFoundException)
                    {
                        // Gracefully swallowing the exception
                    }

                return TimeZoneInfo.Local;
            }
        }

        public ClockMode ClockMode
        {
            get
            {
                try
                {
                    return (ClockMode)Mode;
                }
                catch (InvalidCastException)
                {
                    // Gracefully swallowing the exception...
                }

                // A Mode value that cannot be cast shows an analog clock.
                return ClockMode.Analog;
            }
        }

        public DateTime Now
        {
            get => _now;
            private set
            {
                if (SetProperty(ref _now, value))
                {
                    OnPropertyChanged("AdjustedTime");
                }
            }
        }

        public DateTime AdjustedTime
        {
            get
            {
                // Converting to UTC first makes the offset apply to one absolute instant: 12:00
                // UTC in a zone at +02:00 gives 14:00.
                DateTime currentTime = Now.ToUniversalTime();
                var offset = TimeZone.GetUtcOffset(currentTime);
                return currentTime + offset;
            }
        }

        void ITimerSink.OnTimer()
        {
            DateTime currentTime = Time.Instance.Now;
            // Comparing seconds limits updates to one per second change: ticks at 10:00:00.2 and
            // 10:00:00.7 leave Now alone, and 10:00:01.1 replaces it.
            if (currentTime.Second != Now.Second)
                Now = currentTime;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.PropertyName == "TimeZoneId")
            {
                OnPropertyChanged("AdjustedTime");
            }
            else if (e.PropertyName == "Mode")
            {
                OnPropertyChanged("ClockMode");
            }
        }
    }
}
