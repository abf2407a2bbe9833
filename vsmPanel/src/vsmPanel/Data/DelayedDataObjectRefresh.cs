using System;
using System.Windows;
using System.Windows.Threading;
using vsmPanel.Base;
using vsmPanel.Lib.Controls.Wpf;
using Contract = Lanrotor.Common.Validation.Contract;

namespace vsmPanel.Data
{
    /// <summary>
    /// Monitors a <see cref="DataObject"/> for refresh events and delays
    /// propagation of these events. This is useful when handling complex
    /// refresh computations in data bindings, where excessive propagation
    /// may cause a measurable performance hit.
    /// </summary>
    internal class DelayedDataObjectRefresh
    {
        private DispatcherTimerTick _timer;
        /// <summary>
        /// Tick count of the first refresh in the current burst; null when no burst is pending.
        /// </summary>
        private int? _firstRefreshTicks;

        public DelayedDataObjectRefresh(DependencyObject host,
            DataObject source)
        {
            Contract.ArgumentNotNull(host, "host");
            // The host provides the dispatcher timer, and only framework elements are accepted.
            Contract.Argument(host is FrameworkElement ||
                              host is FrameworkContentElement,
                              "host is not a FrameworkElement");
            Contract.ArgumentNotNull(source, "source");

            Source = source;

            // The timer is created stopped; each source refresh restarts it, so it only fires
            // after 100 ms with no further refreshes.
            _timer = new DispatcherTimerTick(
                host,
                TimeSpan.FromMilliseconds(100),
                timer_Tick,
                DispatcherPriority.Background,
                false);

            // prepare notification propagation
            Source.Refresh += source_Refresh;
        }

        public DelayedDataObjectRefresh(DependencyObject host,
            DataObject source,
            EventHandler<EventArgs> handler) :
            this(host, source)
        {
            Contract.ArgumentNotNull(handler, "handler");

            Refresh += handler;
        }

        public DataObject Source { get; private set; }

        public event EventHandler<EventArgs> Refresh;

        protected virtual void OnRefresh()
        {
            var handler = Refresh;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void source_Refresh(object sender, EventArgs e)
        {
            // If the refresh event is constantly retriggered and its delayed
            // refresh is pushed forward constantly, the delayed refresh might
            // never occur, possibly leading to serious trouble in the attached
            // consumers. To avoid this, the delayed refresh is forcibly
            // executed by capping its delay in case the first refresh event
            // happens 2000 ms ago.

            // get current ticks
            var now = Time.TickCount;
            // Example: refreshes at 0, 50 and 100 ms and so on keep restarting the timer; the
            // first one at or after 2000 ms fires Refresh at once, and the burst starts over.
            var startTimer = true;

            // save first event if delayed refresh phase is just starting
            if (!_firstRefreshTicks.HasValue)
                _firstRefreshTicks = now;
            // perform refresh if delayed phase has timed out
            else if (now - _firstRefreshTicks.Value >= 2000)
            {
                // perform delayed refresh
                OnRefresh();

                // reset to prepare next delayed refresh phase
                _firstRefreshTicks = null;

                startTimer = false;
            }

            // - reset (the existing) timer, hence start/restart delayed
            //   refresh phase...
            // - OR: just stop the timer
            _timer.Stop();

            if (startTimer)
                _timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // perform delayed refresh...
            OnRefresh();
            // ...and stop (then next refresh phase can start...)
            _timer.Stop();
            // Clearing the start tick lets the next refresh begin a new burst.
            _firstRefreshTicks = null;
        }
    }
}
