/*
 * Lets callers run actions on a dispatcher's execution context while holding one reference on that
 * dispatcher from construction until disposal. When the caller is already on the dispatcher's
 * thread an action runs inline; otherwise it is queued through EnqueueTask.
 * InvokeAsyncWithWaitHandle wraps the action in an AgentTask so the caller can wait for it or poll
 * it. Exception events and timer registration are forwarded straight to the dispatcher.
 */
using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public sealed class Agent : IAgent, IDisposable
    {
        private readonly AgentTaskDispatcher _dispatcher;
        private bool _disposed;

        /// <summary>
        /// Reports -1 when the dispatcher was built without an index.
        /// </summary>
        public int Index => _dispatcher.Index;

        /// <summary>
        /// True only for ContinueOnUnhandledExceptions. In that mode exceptions from queued actions
        /// reach UnhandledException instead of propagating on the dispatcher's thread.
        /// </summary>
        public bool IsHandlingExceptions => _dispatcher.Strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions;

        public bool IsInvokeRequired => _dispatcher.IsInvokeRequired;

        /// <summary>
        /// Handlers are stored on the dispatcher, not here. They are shared with every agent on the
        /// same dispatcher and stay attached after this agent is disposed.
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException
        {
            add => _dispatcher.UnhandledException += value;
            remove => _dispatcher.UnhandledException -= value;
        }

        public static Agent Create(AgentTaskDispatcher dispatcher)
        {
            Contract.ArgumentNotNull(dispatcher, nameof(dispatcher));

            return new Agent(dispatcher);
        }

        /// <summary>
        /// The new dispatcher starts with zero references, so this agent is its only holder.
        /// Disposing the agent stops the thread and, because joinWhenStopped is true, also disposes
        /// the dispatcher.
        /// </summary>
        public static Agent CreateThreadBasedAgent(TaskExecutionStrategy strategy) => new Agent(new AgentTaskDispatcherWithThread(strategy, true));

        /// <summary>
        /// Same release as Dispose, but the finalizer is not suppressed.
        /// </summary>
        public void Join()
        {
            Dispose(true);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void InvokeAsync(Action task)
        {
            // After disposal, actions are dropped without error or execution.
            if (_disposed)
            {
                return;
            }

            // An inline call runs before any actions still waiting in the queue.
            if (IsInvokeRequired)
            {
                _dispatcher.EnqueueTask(task);
            }
            else
            {
                task();
            }
        }

        public IAsyncResult InvokeAsyncWithWaitHandle(Action task)
        {
            // Unlike InvokeAsync, a disposed agent goes through Contract.NotDisposed here instead
            // of silently dropping the action.
            Contract.NotDisposed(_disposed, this);

            var taskApm = new AgentTask(task, this);

            // The dispatcher queues this wrapper rather than the raw action. Its execution is what
            // marks taskApm complete and signals any waiter.
            void temporaryDelegate()
            {
                taskApm.ExecuteWithinAgentContext();
            }

            if (IsInvokeRequired)
            {
                _dispatcher.EnqueueTask(temporaryDelegate);
            }
            else
            {
                temporaryDelegate();
            }

            // When the action ran inline, the returned result is already completed.
            return taskApm;
        }

        internal void RegisterTimer(AgentTimer timer, AgentTimerDelegate timerDelegate)
        {
            _dispatcher.RegisterTimer(timer, timerDelegate);
        }

        internal void UnregisterTimer(AgentTimer timer)
        {
            _dispatcher.UnregisterTimer(timer);
        }

        private Agent(AgentTaskDispatcher dispatcher)
        {
            _dispatcher = dispatcher;

            // The first reference taken on a dispatcher starts it (see
            // AgentTaskDispatcher.Acquire).
            _dispatcher.Acquire();
        }

        ~Agent() => Dispose(false);

        private void Dispose(bool disposing)
        {
            // Only the explicit path releases the dispatcher reference, and only once. Later
            // Dispose or Join calls do nothing.
            if (!_disposed & disposing)
            {
                _disposed = true;
                _dispatcher.Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        // Interface
        bool IAgent.IsInvokeRequired => IsInvokeRequired;

        // Interface
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IAgent.InvokeAsync(Action task)
        {
            InvokeAsync(task);
        }

        // Interface
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IAsyncResult IAgent.InvokeAsyncWithWaitHandle(Action task) => InvokeAsyncWithWaitHandle(task);
    }
}
