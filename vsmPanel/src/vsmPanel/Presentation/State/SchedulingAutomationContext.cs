/*
 * Holds the channel selected for scheduling automation and raises ChannelSelected through its
 * WeakEvent when the Set extension returns true for a new value. It listens to the kernel's
 * schedule refresh from construction on. When the refreshed schedule no longer contains the
 * selected channel, the selection is reset to 0.
 */
#region Usings

using System;
using vsmPanel.Core;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;

#endregion

namespace vsmPanel.Presentation.State
{
    public class SchedulingAutomationContext
    {
        /// <summary>
        /// Starts at 0, the same value the refresh handler assigns when the selected channel
        /// disappears from the schedule.
        /// </summary>
        private ulong _channelRsn;   
        public event EventHandler<EventArgs> ChannelSelected
        {
            add
            {
                ChannelSelectedWeakEvent.Add(value);
            }
            remove
            {
                ChannelSelectedWeakEvent.Remove(value);
            }
        }
        protected virtual void OnChannelSelected()
        {
            ChannelSelectedWeakEvent.Raise(this, EventArgs.Empty);
        }
        public readonly Lib.WeakEvent<EventArgs> ChannelSelectedWeakEvent = new Lib.WeakEvent<EventArgs>();

        public SchedulingAutomationContext()
        {
            Kernel.Instance.Schedule.Refresh += Schedule_Refresh;
        }

        private void Schedule_Refresh(object sender, EventArgs e)
        {
            var schedule = (Data.Schedule)sender;
            if (!schedule.Channels.ContainsKey(_channelRsn))
            {
                SelectedChannelRsn = 0;
            }
        }
        public ulong SelectedChannelRsn
        {
            get
            {
                return _channelRsn;
            }
            set
            {
                if (value.Set(ref _channelRsn))
                {
                    OnChannelSelected();
                }
            }
        }
    }
}
