using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// A timer whose callback runs on the thread of an <see cref="Agent"/>. A negative due time or
    /// period disables the first or the repeated runs.
    /// </summary>
    public sealed class AgentTimer : IDisposable
    {
        private readonly Agent _agent;
        private bool _disposed;

        public AgentTimer(Agent agent, AgentTimerDelegate callback, TimeSpan dueTime, TimeSpan period)
        {
            Contract.ArgumentNotNull(agent, nameof(agent));
            Contract.ArgumentNotNull(callback, nameof(callback));

            _agent = agent;
            DueTime = dueTime;
            Period = period;
            _agent.RegisterTimer(this, callback);
        }

        public TimeSpan DueTime { get; private set; }

        public TimeSpan Period { get; private set; }

        /// <summary>
        /// Raised by <see cref="Change"/>; the dispatcher reschedules the timer from that moment.
        /// </summary>
        public event EventHandler TimerChanged;

        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            Contract.NotDisposed(_disposed, this);

            DueTime = dueTime;
            Period = period;
            TimerChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                _agent.UnregisterTimer(this);
            }
        }
    }
}
