/*
 * Runs queued actions and periodic timers for an execution context that a subclass supplies, with
 * a reference count deciding when that context starts and stops. Callers enqueue actions into a
 * ThreadPipe, and the subclass's loop drains it with one of the two Execute methods and calls
 * ExecutePendingTimers. Acquire taking the count from zero to one calls StartOverride and raises
 * Started; Release reaching zero calls StopOverride and raises Stopped. Dispose raises Disposing,
 * calls JoinOverride and marks the instance, after which Acquire, Release and RegisterTimer go
 * through the not-disposed check.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public abstract class AgentTaskDispatcher : IDisposable
    {
        /// <summary>
        /// Event payload naming the dispatcher that raised the event. It can only be constructed
        /// inside this assembly.
        /// </summary>
        public sealed class DispatcherEventArgs : EventArgs
        {
            internal DispatcherEventArgs(AgentTaskDispatcher dispatcher)
            {
                Dispatcher = dispatcher;
            }

            public AgentTaskDispatcher Dispatcher { get; }
        }

        /// <summary>
        /// Schedule for one registered AgentTimer, holding its next due time in UTC. It subscribes
        /// to TimerChanged on construction and unsubscribes on Dispose, which UnregisterTimer
        /// calls.
        /// </summary>
        private sealed class TimerLogic : IDisposable
        {
            private DateTime _invocationTime;
            private readonly AgentTimer _timer;
            private readonly AgentTimerDelegate _timerDelegate;

            internal TimerLogic(AgentTimer timer, AgentTimerDelegate timerDelegate)
            {
                _timer = timer;
                _timer.TimerChanged += Timer_TimerChanged;
                _timerDelegate = timerDelegate;
                // DateTime.MaxValue means "not scheduled". The call below replaces it at once
                // unless DueTime is negative.
                _invocationTime = DateTime.MaxValue;

                ChangeInvocationTime(DateTime.UtcNow);
            }

            ~TimerLogic()
            {
                Dispose(false);
            }

            public AgentTimer Timer => _timer;

            internal void ChangeInvocationTime(DateTime now)
            {
                // A negative DueTime disables the timer. Otherwise, with DueTime 250 ms, the timer
                // is due 250 ms after now.
                if (_timer.DueTime.TotalMilliseconds < 0)
                {
                    _invocationTime = DateTime.MaxValue;
                    return;
                }

                _invocationTime = now + _timer.DueTime;
            }

            /// <summary>
            /// Fires at most once per call, however many periods were missed. The next due time
            /// counts from this tick's now, not from the previous due time. Example: due at T,
            /// Period 100 ms, tick at T+30 ms; next due is T+130 ms.
            /// </summary>
            internal void Tick(DateTime now, ref int invocationCount)
            {
                if (_invocationTime <= now)
                {
                    // If the delegate throws, the due time is not advanced and the count is not
                    // incremented. The exception leaves ExecutePendingTimers.
                    _timerDelegate(now);

                    // A negative Period makes the timer one-shot.
                    if (_timer.Period.TotalMilliseconds < 0)
                    {
                        _invocationTime = DateTime.MaxValue;
                    }
                    else
                    {
                        _invocationTime = now + _timer.Period;
                    }

                    invocationCount++;
                }
            }

            private void Dispose(bool disposing)
            {
                _timer.TimerChanged -= Timer_TimerChanged;
            }

            /// <summary>
            /// Any change to the timer restarts its due time from the moment of the change,
            /// discarding the current schedule.
            /// </summary>
            private void Timer_TimerChanged(object sender, EventArgs e)
            {
                ChangeInvocationTime(DateTime.UtcNow);
            }

            public void Dispose()
            {
                Dispose(true);

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Tells callers whether to enqueue an action instead of running it directly on the current
        /// thread.
        /// </summary>
        public abstract bool IsInvokeRequired { get; }

        /// <summary>
        /// Pending actions. EnqueueTask sends into it, and each Execute pass receives everything
        /// pending as a linked chain of chunks.
        /// </summary>
        private readonly ThreadPipe<Action> _pipe = new ThreadPipe<Action>(1024, 4);
        private readonly TaskExecutionStrategy _strategy;
        private readonly int? _index;
        private bool _disposed;
        /// <summary>
        /// Number of current holders. It is changed only through Interlocked, and its start value
        /// comes from the subclass.
        /// </summary>
        private int _references;
        /// <summary>
        /// The array is never changed in place: registration swaps in a new copy, so readers of the
        /// volatile field get a consistent snapshot without locking. Writers run one at a time
        /// (MethodImplOptions.Synchronized), so no copy is built from a stale array.
        /// </summary>
        private volatile TimerLogic[] _timers = new TimerLogic[0];

        /// <summary>
        /// StartOverride runs on the zero-to-one transition in Acquire. A subclass passing a
        /// nonzero references value is not started by its first Acquire.
        /// </summary>
        protected AgentTaskDispatcher(TaskExecutionStrategy strategy, int references, int? index = default)
        {
            _strategy = strategy;
            _references = references;
            _index = index;
        }

        /// <summary>
        /// CompareExchange with 0 and 0 is an atomic read. It writes only when the value is already
        /// 0, and then writes 0.
        /// </summary>
        public bool IsRunning => Interlocked.CompareExchange(ref _references, 0, 0) != 0;

        public int ReferenceCount => Interlocked.CompareExchange(ref _references, 0, 0);

        public int Index => _index ?? -1;

        public TaskExecutionStrategy Strategy => _strategy;

        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        public event EventHandler<DispatcherEventArgs> Disposing;

        public event EventHandler<DispatcherEventArgs> Stopped;

        public event EventHandler<DispatcherEventArgs> Started;

        /// <summary>
        /// Same as Dispose, but the finalizer is not suppressed.
        /// </summary>
        public void Join()
        {
            Dispose(true);
        }

        protected bool HasEnqueuedTasks => _pipe.HasElements;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int ExecuteEnqueuedTasksWithExceptionHandling()
        {
            var count = 0;

            ThreadPipeChunk<Action> first = default;
            ThreadPipeChunk<Action> last = default;

            Exception lastException = default;

            if (_pipe.ReceiveOrDefault(out first, out last))
            {
                var chunk = first;

                while (!ReferenceEquals(chunk, default))
                {
                    var length = chunk._length;
                    var buffer = chunk._buffer;

                    for (var i = 0; i < length; i++)
                    {
                        try
                        {
                            buffer[i]();
                        }
                        catch (Exception exception)
                        {
                            // A throwing task does not stop the tasks after it. Only the last
                            // exception is kept.
                            lastException = exception;
                        }

                        // Clearing the slot drops the chunk's reference to the delegate before the
                        // chunk is recycled.
                        buffer[i] = default;
                    }

                    chunk = chunk._next;
                    // Counts every received task, including the ones that threw.
                    count += length;
                }

                _pipe.Recycle(first, last);
            }

            // The kept exception is handled only after every chunk has been recycled.
            if (!(lastException is null))
            {
                if (_strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions)
                {
                    // Reported with isTerminating false, and the method still returns the count.
                    UnhandledException.Raise(this, new UnhandledExceptionEventArgs(lastException, false));
                }
                else
                {
                    throw lastException;
                }
            }

            return count;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int ExecuteEnqueuedTasksWithoutExceptionHandling()
        {
            var count = 0;

            ThreadPipeChunk<Action> first = default;
            ThreadPipeChunk<Action> last = default;

            if (_pipe.ReceiveOrDefault(out first, out last))
            {
                var chunk = first;

                while (!ReferenceEquals(chunk, default))
                {
                    var length = chunk._length;
                    var buffer = chunk._buffer;

                    for (int i = 0; i < length; i++)
                    {
                        buffer[i]();
                        buffer[i] = default;
                    }

                    chunk = chunk._next;
                    count += length;
                }

                _pipe.Recycle(first, last);
            }

            return count;
        }

        /// <summary>
        /// Reads the array once, so registrations made during the pass don't affect it. Every timer
        /// is compared against the same now. Returns how many timers fired.
        /// </summary>
        protected int ExecutePendingTimers()
        {
            var timers = _timers;
            var length = timers.Length;

            if (length > 0)
            {
                var now = DateTime.UtcNow;
                var sum = 0;

                for (int i = 0; i < length; i++)
                {
                    timers[i].Tick(now, ref sum);
                }

                return sum;
            }

            return 0;
        }

        /// <summary>
        /// Only the zero-to-one transition starts the context. Later calls just add a holder and
        /// return the new count.
        /// </summary>
        internal int Acquire()
        {
            AssertNotDisposed();

            var count = Interlocked.Increment(ref _references);

            if (count == 1)
            {
                StartOverride();
                Started.Raise(this, new DispatcherEventArgs(this));
            }

            return count;
        }

        /// <summary>
        /// Reaching zero stops the context. A Release without a matching Acquire takes the count
        /// below zero and throws.
        /// </summary>
        internal int Release()
        {
            AssertNotDisposed();

            var count = Interlocked.Decrement(ref _references);

            if (count == 0)
            {
                StopOverride();
                Stopped.Raise(this, new DispatcherEventArgs(this));
            }
            else if (count < 0)
            {
                throw new InvalidOperationException("Reference count less than zero");
            }

            return count;
        }

        /// <summary>
        /// Builds a copy one entry longer. The new TimerLogic computes its first due time at
        /// construction, so the countdown starts at registration. Registering the same timer twice
        /// adds two entries, and both fire.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void RegisterTimer(AgentTimer timer, AgentTimerDelegate timerDelegate)
        {
            AssertNotDisposed();

            var existingTimers = _timers;

            var timerOperation = new TimerLogic(timer, timerDelegate);
            var updatedTimers = new TimerLogic[existingTimers.Length + 1];

            existingTimers.CopyTo(updatedTimers, 0);

            updatedTimers[existingTimers.Length] = timerOperation;

            _timers = updatedTimers;
        }

        /// <summary>
        /// Drops every entry whose Timer is this instance and disposes it, which unsubscribes it
        /// from TimerChanged. The new array is sized for removing exactly one entry, so the timer
        /// must be registered exactly once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void UnregisterTimer(AgentTimer timer)
        {
            var existingTimers = _timers;

            var length = existingTimers.Length;
            var updatedTimers = new TimerLogic[length - 1];
            var index = 0;

            for (int i = 0; i < length; i++)
            {
                var loop = existingTimers[i];

                if (ReferenceEquals(loop.Timer, timer))
                {
                    loop.Dispose();
                }
                else
                {
                    updatedTimers[index] = loop;
                    index++;
                }
            }

            _timers = updatedTimers;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void EnqueueTask(Action task)
        {
            _pipe.Send(task);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AssertNotDisposed()
        {
            Contract.NotDisposed(_disposed, this);
        }

        /// <summary>
        /// Disposing is raised only on the first explicit call. JoinOverride runs on every call,
        /// including repeated Dispose or Join.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                Disposing.Raise(this, new DispatcherEventArgs(this));
            }

            JoinOverride();

            if (!_disposed)
            {
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected abstract void JoinOverride();

        protected abstract void StopOverride();

        protected abstract void StartOverride();
    }
}
