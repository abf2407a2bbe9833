using System;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// Runs actions on the thread of its dispatcher.
    /// </summary>
    public interface IAgent
    {
        bool IsInvokeRequired { get; }

        void InvokeAsync(Action task);

        IAsyncResult InvokeAsyncWithWaitHandle(Action task);
    }
}
