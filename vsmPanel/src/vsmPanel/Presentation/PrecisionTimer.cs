/*
 * Shares a single DispatcherTimer among all subscribers to the static Tick event, ticking at
 * CompileTimeSettings.PrecisionUpdateInterval on the dispatcher of the thread that first
 * subscribes. The first subscription creates and starts it; removing the last one stops it and
 * drops the instance, so the next subscription starts a fresh timer.
 */
using System;
using System.Windows.Threading;

namespace vsmPanel.Presentation
{
	sealed class PrecisionTimer : IDisposable
	{
		static PrecisionTimer s_instance;

		public static event EventHandler Tick
		{
			add
			{
				if (s_instance == null)
				{
					s_instance = new PrecisionTimer();
				}

				s_instance.InternalTick += value;
			}
			remove
			{
				if (s_instance == null)
				{
					return;
				}

				s_instance.InternalTick -= value;

				if (s_instance.InternalTick == null)
				{
					s_instance.Dispose();
					s_instance = null;
				}
			}
		}

		DispatcherTimer _timer;

		event EventHandler InternalTick;

		PrecisionTimer()
		{
			_timer = new DispatcherTimer(CompileTimeSettings.PrecisionUpdateInterval, DispatcherPriority.Normal, Timer_Tick, Dispatcher.CurrentDispatcher);
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			OnTick(EventArgs.Empty);
		}

		void OnTick(EventArgs e)
		{
			InternalTick?.Invoke(this, e);
		}

		public void Dispose()
		{
			if (_timer != null)
			{
				_timer.Stop();
				_timer = null;
			}
		}
	}
}
