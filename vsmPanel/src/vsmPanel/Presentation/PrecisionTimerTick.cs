/*
 * Ties a callback's PrecisionTimer subscription to an element's lifetime: subscribed at
 * construction, dropped on Unloaded and restored on Loaded. The _isRegistered flag stops the first
 * Loaded after construction from subscribing twice.
 */
using System;
using System.Windows;

namespace vsmPanel.Presentation
{
	class PrecisionTimerTick
	{
		bool _isRegistered;

		public PrecisionTimerTick(FrameworkElement host, EventHandler callback)
		{
			Host = host;
			Callback = callback;

			PrecisionTimer.Tick += Callback;

			Host.Loaded += Host_Loaded;
			Host.Unloaded += Host_Unloaded;

			_isRegistered = true;
		}

		public FrameworkElement Host { get; private set; }

		public EventHandler Callback { get; private set; }

		void Host_Loaded(object sender, RoutedEventArgs e)
		{
			if (!_isRegistered)
			{
				PrecisionTimer.Tick += Callback;
				_isRegistered = true;
			}
		}

		void Host_Unloaded(object sender, RoutedEventArgs e)
		{
			PrecisionTimer.Tick -= Callback;
			_isRegistered = false;
		}
	}
}
