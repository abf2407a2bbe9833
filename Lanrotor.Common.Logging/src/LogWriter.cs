namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Represents a stub for log writer.
    /// </summary>
    public sealed class LogWriter : ILogWriter
    {
        #region Static area
        /// <summary>
        /// Gets default instance of log writer.
        /// </summary>
        public static readonly ILogWriter Default = new LogWriter();
        #endregion

        #region Methods
        /// <summary>
        /// The private constructor keeps Default as the only instance.
        /// </summary>
        LogWriter()
        {
        }
        #endregion

        string ILogWriter.Name => "Void";

        /// <summary>
        /// Always reporting disabled lets callers skip formatting entirely.
        /// </summary>
        bool ILogWriter.IsEnabled(Severity severity) => false;

        void ILogWriter.Write(Severity severity, string message)
        {
        }
    }
}
