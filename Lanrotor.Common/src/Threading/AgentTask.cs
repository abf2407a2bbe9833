/*
 * Tracks one action run on an agent as an IAsyncResult. The action runs through
 * ExecuteWithinAgentContext, which always records completion. A ManualResetEventSlim is created
 * only when a caller first asks for AsyncWaitHandle. Two memory barriers pair the completion flag
 * with that lazy creation, so a handle created after completion still ends up set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lanrotor.Common.Threading
{
    internal sealed class AgentTask : IAsyncResult
    {
        private readonly Agent _agent;
        private readonly Action _task;
        private bool _isCompleted;
        /// <summary>
        /// Created on first access with thread-safe initialization. Both the executor and the
        /// getter may touch it from different threads.
        /// </summary>
        private readonly Lazy<ManualResetEventSlim> _waitHandle = new Lazy<ManualResetEventSlim>(() => new ManualResetEventSlim(false), true);

        public AgentTask(
            Action task,
            Agent agent)
        {
            _isCompleted = false;
            _agent = agent;
            _task = task;
        }

        ~AgentTask()
        {
            // Checking IsValueCreated avoids creating an event only to dispose it.
            if (_waitHandle.IsValueCreated)
            {
                _waitHandle.Value.Dispose();
            }
        }

        /// <summary>
        /// Evaluated each time it is read, from the reading thread, rather than recorded when the
        /// action ran.
        /// </summary>
        public bool CanCompleteSynchronously => !_agent.IsInvokeRequired;

        public IAsyncResult AsyncResult => this;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ExecuteWithinAgentContext()
        {
            try
            {
                _task();
            }
            finally
            {
                // Because this sits in a finally block, the flag is set and waiters are released
                // even when the action throws. The exception still propagates to the caller.
                _isCompleted = true;
                // Orders the flag write before the IsValueCreated check. Either this path sees the
                // handle and sets it, or the getter sees the flag.
                Thread.MemoryBarrier();

                if (_waitHandle.IsValueCreated)
                {
                    _waitHandle.Value.Set();
                }
            }
        }

        // Interface
        object IAsyncResult.AsyncState => null;

        // Interface
        WaitHandle IAsyncResult.AsyncWaitHandle
        {
            get
            {
                // The handle is created before the flag is read, so a completion that happened
                // before creation still leaves it set. Setting an already set event has no further
                // effect.
                var handle = _waitHandle.Value;
                Thread.MemoryBarrier();
                if (_isCompleted)
                {
                    handle.Set();
                }

                return handle.WaitHandle;
            }
        }

        // Interface
        bool IAsyncResult.CompletedSynchronously => CanCompleteSynchronously;

        // Interface
        bool IAsyncResult.IsCompleted => _isCompleted;
    }
}
