using System.ComponentModel;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Provides data for property changed event of <see cref="LogWriter"/> type.
    /// </summary>
    /// <typeparam name="T">Type of base log writer.</typeparam>
    public sealed class LogWriterPropertyChangedEventArgs<T>
        : PropertyChangedEventArgs
        where T : ILogWriter
    {
        /// <summary>
        /// The internal constructor means only writers in this assembly raise these arguments.
        /// </summary>
        internal LogWriterPropertyChangedEventArgs(T logger, string property)
            : base(property)
        {
            this.Logger = logger;
        }

        /// <summary>
        /// Gets base log writer.
        /// </summary>
        public T Logger { get; }
    }
}
