/*
 * Shows a clock and one tab per scheduling channel, and passes the chosen tab's channel to the
 * panel context. Channel ids arrive through the ChannelRsns dependency property, from a binding or
 * from the schedule's Refresh event, and each change rebuilds Channels from the schedule's channel
 * lookup. The panel context is fetched only when the control loads, so tab choices are passed on
 * only after that. The timer handler redraws the clock label when the second changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using vsmPanel.Presentation.State;

namespace vsmPanel.Presentation.Controls
{
	/// <summary>
	/// Interaction logic for SchedulingAutomationBar.xaml
	/// </summary>
	public partial class SchedulingAutomationBar
	{
    private PrecisionTimerTick _timer;
    private DateTime _now;
    private Lib.Controls.Wpf.ObservableCollectionEx<Data.SchedulingChannel> _channels = new Lib.Controls.Wpf.ObservableCollectionEx<Data.SchedulingChannel>();
    private PanelContext _panelContext;

    public static readonly DependencyProperty ChannelRsnsProperty =
        DependencyProperty.Register("ChannelRsns", typeof(IEnumerable<ulong>), typeof(SchedulingAutomationBar), new FrameworkPropertyMetadata(null, ChannelRsnsPropertyChanged));

    public SchedulingAutomationBar ()
    {
      InitializeComponent();

      Loaded += OnLoaded;
      Unloaded += OnUnloaded;

      // The label starts from the current time so it is not blank before the first tick;
      // timer_Tick later compares against this stored value.
      _now = Lib.Tools.RoundTimeToSecond(Base.Time.Instance.Now);
      currentTimeLabel.Content = _now.ToString(UserSettings.Instance.TimeFormat);

      _timer = new PrecisionTimerTick(this, timer_Tick);

      // This is subscribed in the constructor rather than in OnLoaded, so the handler stays
      // attached across unload and reload.
      Core.Kernel.Instance.Schedule.Refresh += Schedule_Refresh;
    }

    public IEnumerable<ulong> ChannelRsns
    {
      get { return (IEnumerable<ulong>)GetValue(ChannelRsnsProperty); }
      set { SetValue(ChannelRsnsProperty, value); }
    }

    private static void ChannelRsnsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      SchedulingAutomationBar thiz = (SchedulingAutomationBar)obj;
      IEnumerable<ulong> rsns = e.NewValue as IEnumerable<ulong>;

      // Clearing first means a null value leaves the control with no channels.
      thiz._channels.Clear();

      if (rsns != null)
      {
        // Lookups that give null are dropped: ids {1, 2, 3} where 2 has no channel give two tabs.
        // The query is lazy, so AddRange and Any each run the lookups again.
        IEnumerable<Data.SchedulingChannel> channels = rsns.Select(delegate(ulong rsn) { return new { rsn, channel = Core.Kernel.Instance.Schedule.Channels[rsn] }; }).Where(a => a.channel != null).Select(a => a.channel);

        thiz._channels.AddRange(channels);

        // if any channel found
        if (channels.Any())
        {
          // selected the first tab
          thiz.channelsTab.SelectedIndex = 0;
        }
      }
    }

    public IEnumerable<Data.SchedulingChannel> Channels
    {
      get { return _channels; }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      _panelContext = PanelEvents.RaiseRequestPanelContextEvent(this);
      if (_panelContext != null) _panelContext.SchedulingAutomationContext.ChannelSelected += SchedulingAutomationContext_ChannelSelected;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (_panelContext != null) _panelContext.SchedulingAutomationContext.ChannelSelected -= SchedulingAutomationContext_ChannelSelected;
    }

    private void Schedule_Refresh(object sender, EventArgs e)
    {
      Data.Schedule schedule = (Data.Schedule)sender;

      HashSet<ulong> channels = new HashSet<ulong>(schedule.Channels.Keys);

      // SetEquals ignores order and duplicates, so a refresh listing the same ids in another order
      // keeps the tabs and selection; a different set replaces ChannelRsns and rebuilds them.
      if (ChannelRsns == null || !channels.SetEquals(ChannelRsns))
      {
        ChannelRsns = channels;
      }
    }

    private void timer_Tick(object sender, EventArgs e)
    {
      DateTime now = Base.Time.Instance.Now;
      
      // Only the Second field is compared: a tick at 10:00:05.300 against a stored 10:00:05
      // changes nothing, while one at 10:00:06.010 updates the label.
      if (now.Second != _now.Second)
      {
        _now = Lib.Tools.RoundTimeToSecond(now);
        currentTimeLabel.Content = _now.ToString(UserSettings.Instance.TimeFormat);
      }
    }

    #region [SchedulingAutomationContext]
    private void SchedulingAutomationContext_ChannelSelected(object sender, EventArgs e)
    {
    }
    #endregion

    #region [events]

    private void channelsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Data.SchedulingChannel channel = ((TabControl)sender).SelectedItem as Data.SchedulingChannel;

      // Selections made before OnLoaded finds a panel context are not passed on.
      if (channel != null && _panelContext != null)
      {
        _panelContext.SchedulingAutomationContext.SelectedChannelRsn = channel.Rsn;
      }
    }

    #endregion
  }
}
