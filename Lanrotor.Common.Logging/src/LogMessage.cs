using System;
using System.Runtime.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging
{
    /// <summary>
    /// Represents a log message.
    /// </summary>
    [DataContract]
    public sealed class LogMessage
    {
        /// <summary>
        /// Creates instance of the class <see cref="LogMessage"/> type.
        /// </summary>
        /// <param name="severity">Message severity.</param>
        /// <param name="text">Message text to collect.</param>
        /// <param name="source">Log source.</param>
        /// <param name="time">Add event time to log message.</param>
        public LogMessage(
            Severity severity,
            string text,
            string source = null,
            DateTime? time = null)
        {
            // Text must not be null; source and time may be.
            Contract.ArgumentNotNull(text, nameof(text));
            
            // Properties stay settable after construction for data contract deserialization, which
            // does not run this constructor, so Text may still end up null.
            this.Severity = severity;
            this.Source = source;
            this.Text = text;
            this.Time = time;
        }

        /// <summary>
        /// Gets severity the message has declared with.
        /// </summary>
        [DataMember]
        public Severity Severity { get; set; }

        /// <summary>
        /// Gets message text.
        /// </summary>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets application where message has produced.
        /// </summary>
        [DataMember]
        public string Source { get; set; }

        /// <summary>
        /// Gets message time stamp.
        /// </summary>
        [DataMember]
        public DateTime? Time { get; set; }
    }
}
