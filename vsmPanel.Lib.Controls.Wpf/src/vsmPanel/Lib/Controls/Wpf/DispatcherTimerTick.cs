/*
 * Runs a callback on a DispatcherTimer that uses the host's dispatcher, and pauses it while the
 * host element is unloaded. Unloaded records whether the timer was running, stops it and detaches
 * the callback. The next Loaded reattaches the callback and restores that enabled state, so one
 * instance keeps its settings across unload and reload cycles. A separate static helper runs an
 * action once after a delay.
 */
namespace vsmPanel.Lib.Controls.Wpf;

using System;
using System.Windows;
using System.Windows.Threading;
using Lanrotor.Common.Validation;
/// <summary>
/// Wraps a DispatcherTimer but provides a method to watch for
/// an owner object's Loaded and Unloaded event.  This allows the host element
/// to be Unloaded and Loaded, while the same instance containing all of the
/// settings for the callback may be used each time.
/// </summary>
public class DispatcherTimerTick {
	/// <summary>
	/// The host must be a FrameworkElement or FrameworkContentElement, because those are the types
	/// whose Loaded and Unloaded events get hooked. The timer runs on the host's Dispatcher and
	/// starts at once when isEnabled is true.
	/// </summary>
	public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback, DispatcherPriority priority, bool isEnabled) {
		Contract.ArgumentNotNull(host, nameof(host));
		Contract.ArgumentNotNull(callback, nameof(callback));
		Contract.Argument(host is FrameworkElement || host is FrameworkContentElement, nameof(host));

		Host = host;
		Callback = callback;
		if (Host is FrameworkElement element) {
			element.Unloaded += new RoutedEventHandler(Element_Unloaded);
			element.Loaded += new RoutedEventHandler(Element_Loaded);
		} else if (Host is FrameworkContentElement contentElement) {
			contentElement.Unloaded += new RoutedEventHandler(Element_Unloaded);
			contentElement.Loaded += new RoutedEventHandler(Element_Loaded);
		}

		// Passing callback here attaches it to Tick from construction on. Element_Unloaded removes
		// it and Element_Loaded adds it back.
		_timer = new DispatcherTimer(interval, priority, callback, host.Dispatcher);
		_timer.IsEnabled = isEnabled;
	}

	public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback, DispatcherPriority priority)
		: this(host, interval, callback, priority, true) {
	}

	public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback)
		: this(host, interval, callback, DispatcherPriority.Background, true) {
	}

	/// <summary>
	/// The action rides in the timer's Tag. On the first tick it is invoked, and then the timer
	/// stops and unhooks its handler, so the action runs only once.
	/// </summary>
	public static void DelayedExecute(Dispatcher dispatcher, TimeSpan delay, Action action) {
		DispatcherTimer timer = new DispatcherTimer(delay, DispatcherPriority.Normal, new EventHandler(DelayedExecuteTimer_Tick), dispatcher);
		timer.Tag = action;
		timer.Start();
	}
	private static void DelayedExecuteTimer_Tick(object sender, EventArgs e) {
		DispatcherTimer owner = (DispatcherTimer)sender;
		((Action)owner.Tag).Invoke();
		owner.Stop();
		owner.Tick -= new EventHandler(DelayedExecuteTimer_Tick);
	}

	public DependencyObject Host {
		get; private set;
	}
	public EventHandler Callback {
		get; private set;
	}
	public bool IsEnabled {
		get { return _timer.IsEnabled; }
		set { _timer.IsEnabled = value; }
	}
	public object Tag {
		get { return _timer.Tag; }
		set { _timer.Tag = value; }
	}
	public void Start() {
		_timer.Start();
	}
	public void Stop() {
		_timer.Stop();
	}
	void Element_Unloaded(object sender, RoutedEventArgs e) {
		// Remembering the enabled state means a timer that was stopped before unload stays stopped
		// after reload.
		_wasEnabledOnUnload = IsEnabled;
		_timer.Stop();
		_timer.Tick -= Callback;
	}
	void Element_Loaded(object sender, RoutedEventArgs e) {
		// The field has a value only after an Unloaded. A Loaded with no earlier Unloaded, such as
		// the first load after construction, does nothing, so Callback is not attached a second
		// time.
		if (_wasEnabledOnUnload.HasValue) {
			_timer.Tick += Callback;
			IsEnabled = _wasEnabledOnUnload.Value;
		}
		_wasEnabledOnUnload = null;
	}

	// Data

	DispatcherTimer _timer;
	/// <summary>
	/// Null means no unload is pending. Otherwise it holds IsEnabled as it was at the last unload.
	/// </summary>
	bool? _wasEnabledOnUnload;
}
