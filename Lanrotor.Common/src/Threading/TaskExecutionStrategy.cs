namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// What a dispatcher does when a queued task throws.
    /// </summary>
    public enum TaskExecutionStrategy
    {
        /// <summary>
        /// The exception leaves the worker loop.
        /// </summary>
        StopOnUnhandledExceptions,

        /// <summary>
        /// The exception is reported through UnhandledException and the worker goes on.
        /// </summary>
        ContinueOnUnhandledExceptions
    }
}
