/*
 * Hosts a Windows Forms SchedulingListView inside a WPF element and keeps its channel list in step
 * with the ChannelRsns dependency property. The list is copied into the child as an array both
 * when the child is created and whenever the property changes. Loading the wrapper loads the child
 * after the base handling, and each timer tick is forwarded to the child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using vsmPanel.Data;
using vsmPanel.Remote;
using vsmPanel.Services;
using vsmPanel.Lib.Security;

namespace vsmPanel.Presentation.WindowsForms
{
	public class SchedulingListViewWrapper : EmbeddedControlWrapper
	{
		public SchedulingListViewWrapper()
		{
			_timer = new PrecisionTimerTick(this, timer_Tick);
		}

		public IEnumerable<ulong> ChannelRsns
		{
			get { return (IEnumerable<ulong>)GetValue(ChannelRsnsProperty); }
			set { SetValue(ChannelRsnsProperty, value); }
		}

		/// Using a DependencyProperty as the backing store for ChannelRsns.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty ChannelRsnsProperty =
			DependencyProperty.Register("ChannelRsns", typeof(IEnumerable<ulong>), typeof(SchedulingListViewWrapper), new FrameworkPropertyMetadata(null, ChannelRsnsPropertyChanged));

		private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			SchedulingListViewWrapper wrapper = (SchedulingListViewWrapper)obj;
			if (e.NewValue != null)
			{
				// A null new value is ignored, so the child keeps its previous channel list.
				wrapper.ChildSchedulingListView.ChannelRsns = ((IEnumerable<ulong>)e.NewValue).ToArray();
			}
		}

		protected override void EnsureChildExists()
		{
			SchedulingListView child = Child as SchedulingListView;
			if (child == null || child.IsDisposed)
			{
				// A child built before any value is set gets an empty array rather than null; a
				// disposed child is replaced.
				IEnumerable<ulong> channelRsns = ChannelRsns ?? Enumerable.Empty<ulong>();
				child = new SchedulingListView(this);
				child.ChannelRsns = channelRsns.ToArray();
				this.Child = child;
			}
		}

		protected override void OnLoaded(object sender, RoutedEventArgs e)
		{
			base.OnLoaded(sender, e);
			ChildSchedulingListView.Load();
		}

		private SchedulingListView ChildSchedulingListView
		{
			get { return (SchedulingListView)Child; }
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			ChildSchedulingListView.TimerTick();
		}

		private PrecisionTimerTick _timer;
	}
}
