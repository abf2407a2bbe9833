/*
 * Runs a dispatcher on a dedicated thread that starts when the first reference is acquired and
 * stops when the last is released. The worker drains the queue in a loop; when a pass finds
 * nothing it runs timers and sleeps 1 ms. After a stop request it drains what is left, then sets
 * _stoppedEvent. IsInvokeRequired goes through a delegate swapped under _sync: while a thread runs
 * it compares thread ids, otherwise it throws ObjectDisposedException. With _joinWhenStopped set,
 * releasing the last reference also disposes the dispatcher, so it cannot be started again.
 */
using System;
using System.Threading;

namespace Lanrotor.Common.Threading
{
    public sealed class AgentTaskDispatcherWithThread : AgentTaskDispatcher
    {
        private readonly bool _joinWhenStopped;
        private readonly ManualResetEventSlim _stoppedEvent;

        private readonly object _sync = new object();
        private volatile bool _running;
        private Thread _thread;
        private IsInvokedRequiredDelegate _isInvokedRequired;

        /// <summary>
        /// The public constructors leave _joinWhenStopped false. A later Acquire can then restart a
        /// stopped dispatcher.
        /// </summary>
        public AgentTaskDispatcherWithThread(TaskExecutionStrategy strategy)
            : this(strategy, false)
        {
        }

        public AgentTaskDispatcherWithThread(TaskExecutionStrategy strategy, int index)
            : this(strategy, false, index)
        {
        }

        internal AgentTaskDispatcherWithThread(
            TaskExecutionStrategy strategy,
            bool joinWhenStopped,
            int? index = default)
            : base(strategy, references: 0, index)
        {
            _joinWhenStopped = joinWhenStopped;
            // Starts set, meaning no worker is running. Start resets it and the worker sets it as
            // its last step.
            _stoppedEvent = new ManualResetEventSlim(true);
            // Until Start runs, any IsInvokeRequired query throws.
            _isInvokedRequired = IsInvokeRequiredWithStoppedState;
            _thread = null;
        }

        public override bool IsInvokeRequired => _isInvokedRequired();

        protected override void JoinOverride()
        {
            Stop();
        }

        protected override void StopOverride()
        {
            Stop();

            if (_joinWhenStopped)
            {
                // Join runs the base Dispose(true): it raises Disposing, calls JoinOverride, whose
                // Stop returns at once because _thread is already null, and marks the dispatcher
                // disposed.
                Join();
            }
        }

        protected override void StartOverride()
        {
            Start();
        }

        /// <summary>
        /// True for every thread except the worker.
        /// </summary>
        private bool IsInvokeRequiredWithRunningState()
        {
            return _thread.ManagedThreadId != Thread.CurrentThread.ManagedThreadId;
        }

        private bool IsInvokeRequiredWithStoppedState()
        {
            throw new ObjectDisposedException(nameof(AgentTaskDispatcherWithThread));
        }

        private void Start()
        {
            // Stops any previous worker before replacing _thread, so two workers never drain the
            // same queue.
            Stop();

            lock (_sync)
            {
                _stoppedEvent.Reset();
                _running = true;
                _isInvokedRequired = IsInvokeRequiredWithRunningState;
                _thread = new Thread(ThreadEntryPoint);
                _thread.Start();
            }
        }

        private void Stop()
        {
            lock (_sync)
            {
                if (_thread is null)
                {
                    return;
                }

                // The delegate is swapped before joining, so callers asking IsInvokeRequired
                // during shutdown get ObjectDisposedException.
                _isInvokedRequired = IsInvokeRequiredWithStoppedState;
                _running = false;
                // Join returns after the worker's final drain. The worker sets the event before
                // exiting, so the Wait that follows returns without blocking.
                _thread.Join();
                _stoppedEvent.Wait();
                _thread = null;
            }
        }

        private void ThreadEntryPoint()
        {
            // Strategy is read once, which fixes the loop for the whole life of this thread.
            if (Strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions)
            {
                while (_running)
                {
                    if (ExecuteEnqueuedTasksWithExceptionHandling() == 0)
                    {
                        // Timers run only after a pass finds no actions, so a steady stream of
                        // actions holds timers back.
                        ExecutePendingTimers();
                        Thread.Sleep(1);
                    }
                }

                // Drains until a pass finds nothing, so actions queued during shutdown still run.
                // Timers do not run after the stop.
                while (ExecuteEnqueuedTasksWithExceptionHandling() > 0)
                {
                }
            }
            else
            {
                while (_running)
                {
                    if (ExecuteEnqueuedTasksWithoutExceptionHandling() == 0)
                    {
                        ExecutePendingTimers();
                        Thread.Sleep(1);
                    }
                }

                while (ExecuteEnqueuedTasksWithoutExceptionHandling() > 0)
                {
                }
            }

            _stoppedEvent.Set();
        }

        private delegate bool IsInvokedRequiredDelegate();
    }
}
