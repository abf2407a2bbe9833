using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using vsmPanel.Base;
using vsmPanel.Lib.Controls.Wpf;
using Contract = Lanrotor.Common.Validation.Contract;

namespace vsmPanel.Data
{
    /// <summary>
    /// Monitors a <see cref="IEntriesUpdate{TEntry}"/> source for entries
    /// update events and delays propagation of these events. This is useful when 
    /// handling complex update computations in data bindings, where excessive 
    /// propagation may cause a measurable performance hit.
    /// </summary>
    internal class DelayedEntriesUpdate<TEntry> where TEntry : DataObject
    {
        private DispatcherTimerTick _timer;
        private int? _firstRefreshTicks;
        /// <summary>
        /// Entries collected since the last propagation; each list is null when no entry of its
        /// kind arrived.
        /// </summary>
        private List<TEntry> _newEntries;
        private List<TEntry> _refreshedEntries;
        private List<TEntry> _removedEntries;

        public DelayedEntriesUpdate(DependencyObject host,
                                    IEntriesUpdate<TEntry> source)
        {
            Contract.ArgumentNotNull(host, "host");
            Contract.Argument(host is FrameworkElement ||
                              host is FrameworkContentElement,
                              "host is not a FrameworkElement");
            Contract.ArgumentNotNull(source, "source");

            Source = source;

            // The timer is created stopped; it fires only once 100 ms pass with no further update.
            _timer = new DispatcherTimerTick(
                host,
                TimeSpan.FromMilliseconds(100),
                timer_Tick,
                DispatcherPriority.Background,
                false);

            // prepare notification propagation
            Source.EntriesUpdate += Source_EntriesUpdate;
        }

        public DelayedEntriesUpdate(DependencyObject host,
                                    IEntriesUpdate<TEntry> source,
                                    EventHandler<EntriesUpdateEventArgs<TEntry>> handler) :
            this(host, source)
        {
            Contract.ArgumentNotNull(handler, "handler");

            EntriesUpdate += handler;
        }

        public IEntriesUpdate<TEntry> Source { get; private set; }
        
        public event EventHandler<EntriesUpdateEventArgs<TEntry>> EntriesUpdate;

        protected virtual void OnEntriesUpdate()
        {
            // The lists are handed to handlers and then dropped, never cleared, so handlers may
            // keep them; lists with no entries reach the event args as null.
            if (EntriesUpdate != null)
                EntriesUpdate(this, new EntriesUpdateEventArgs<TEntry>(_newEntries, _refreshedEntries, _removedEntries));

            _newEntries = _refreshedEntries = _removedEntries = null;
        }

        private void Source_EntriesUpdate(object sender, EntriesUpdateEventArgs<TEntry> e)
        {
            // If the refresh event is constantly retriggered and its delayed
            // refresh is pushed forward constantly, the delayed refresh might
            // never occur, possibly leading to serious trouble in the attached
            // consumers. To avoid this, the delayed refresh is forcibly
            // executed by capping its delay in case the first refresh event
            // happens 2000 ms ago.

            // get current ticks
            var now = Time.TickCount;
            var tick = true;

            // accumulate entries events signaled
            if (e.NewEntries != null)
                EnsureListAdd(ref _newEntries, e.NewEntries);
            if (e.RefreshedEntries != null)
                EnsureListAdd(ref _refreshedEntries, e.RefreshedEntries);
            if (e.RemovedEntries != null)
                EnsureListAdd(ref _removedEntries, e.RemovedEntries);

            // save first event if delayed refresh phase is just starting
            if (!_firstRefreshTicks.HasValue)
                _firstRefreshTicks = now;
            // perform refresh if delayed phase has timed out
            else if (now - _firstRefreshTicks.Value >= 2000)
            {
                // perform delayed refresh
                OnEntriesUpdate();

                // reset to prepare next delayed refresh phase
                _firstRefreshTicks = null;

                tick = false;
            }

            // - reset (the existing) timer, hence start/restart delayed
            //   refresh phase...
            // - OR: just stop the timer
            _timer.Stop();

            if (tick)
                _timer.Start();
        }

        /// <summary>
        /// Creates the list on first use, so kinds that get no entries stay null.
        /// </summary>
        private void EnsureListAdd(ref List<TEntry> listToEnsure, IEnumerable<TEntry> entriesToAdd)
        {
            if (listToEnsure == null)
                listToEnsure = new List<TEntry>();

            listToEnsure.AddRange(entriesToAdd);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // perform delayed refresh...
            OnEntriesUpdate();
            // ...and stop (then next refresh phase can start...)
            _timer.Stop();
            _firstRefreshTicks = null;
        }
    }
}
