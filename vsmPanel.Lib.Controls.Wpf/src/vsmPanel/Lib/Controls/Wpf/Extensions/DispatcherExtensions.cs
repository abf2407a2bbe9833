/*
 * Wraps the Dispatcher's Invoke and BeginInvoke so that a plain Action, such as a lambda, can be
 * passed without casting it to Delegate. Each wrapper forwards an empty argument array. The
 * BeginInvoke wrappers queue the action and return at once, while the Invoke wrappers wait until
 * the action has run on the dispatcher thread.
 */
using System;
using System.Windows.Threading;

namespace vsmPanel.Lib.Controls.Wpf.Extensions
{
	/// <summary>
	/// 
	/// https://learn.microsoft.com/dotnet/api/system.windows.threading.dispatcher
	/// 
	/// https://stackoverflow.com/questions/1108103/how-to-use-net-dispatcher
	/// 
	/// </summary>
	public static class DispatcherExtensions
	{
		public static void BeginInvoke(this Dispatcher dispatcher, Action action)
		{
			dispatcher.BeginInvoke(action, Array.Empty<object>());
		}

		public static void BeginInvoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
		{
			dispatcher.BeginInvoke(action, priority, Array.Empty<object>());
		}

		public static void Invoke(this Dispatcher dispatcher, Action action)
		{
			dispatcher.Invoke(action, Array.Empty<object>());
		}

		public static void Invoke(this Dispatcher dispatcher, DispatcherPriority priority, Action action)
		{
			dispatcher.Invoke(action, priority, Array.Empty<object>());
		}
	}
}
