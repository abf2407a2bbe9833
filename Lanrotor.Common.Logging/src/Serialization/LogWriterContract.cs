using System;
using System.Linq;
using System.Runtime.Serialization;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging.Serialization
{
    /// <summary>
    /// Represents a data contract of log writer.
    /// </summary>
    [DataContract]
    public sealed class LogWriterContract
    {
        /// <summary>
        /// Gets or sets mask.
        /// </summary>
        [DataMember]
        public long? SeverityMask { get; set; }

        /// <summary>
        /// Gets or sets name of writer
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets is writer enable.
        /// </summary>
        [DataMember]
        public bool? IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets type of log writer. Will be ignored when apply.
        /// </summary>
         [DataMember]
        public LogWriterType? Type { get; set; }

        /// <summary>
        /// Gets or sets properties array.
        /// </summary>
        [DataMember]
        public LogWriterPropertyContract[] Properties { get; set; }

        /// <summary>
        /// Create instance of the contract <see cref="LogWriterContract"/> type.
        /// </summary>
        /// <param name="name">Name of writer.</param>
        /// <param name="type">Type of the writer.</param>
        /// <param name="isEnabled">Is enabled property if present.</param>
        /// <param name="mask">Severity mask if present.</param>
        /// <param name="properties">Properties array if present.</param>
        /// <returns>
        /// The instance of the contract <see cref="LogWriterContract"/>.
        /// </returns>
        public static LogWriterContract Create(
            string name,
            LogWriterType? type,
            bool? isEnabled,
            long? mask,
            LogWriterPropertyContract[] properties)
        {
            return new LogWriterContract
            {
                IsEnabled = isEnabled,
                Name = name,
                Properties = properties,
                SeverityMask = mask,
                Type = type
            };
        }

        /// <summary>
        /// Create log writer contract from log writer.
        /// </summary>
        /// <param name="writer">Writer to create contract than represents it.</param>
        /// <returns>
        /// The instance of contract.
        /// </returns>
        public static LogWriterContract Create(ILogWriter writer)
        {
            // A generic writer has no map, so the mask is rebuilt by asking IsEnabled for each
            // known severity.
            Contract.ArgumentNotNull(writer, nameof(writer));
            return new LogWriterContract
            {
                Name = writer.Name,
                SeverityMask = MakeMask(writer),
                Type = LogWriterType.Unknown
            };
        }

        /// <summary>
        /// Create log writer contract from log originator.
        /// </summary>
        /// <param name="writer">Writer to create contract than represents it.</param>
        /// <returns>
        /// The instance of contract.
        /// </returns>
        public static LogWriterContract Create(Originator writer)
        {
            Contract.ArgumentNotNull(writer, nameof(writer));
            return new LogWriterContract
            {
                Name = writer.Name,
                SeverityMask = MakeMask(writer),
                Type = LogWriterType.Originator,
                Properties = new [] { new LogWriterPropertyContract
                {
                    // The property is named after the member, so Apply on Originator finds it by
                    // nameof(Prefix).
                    Name = NameOf<Originator>.Member(t => t.Prefix),
                    Value = VariantContract.Create(writer.Prefix, VariantType.String)
                }}
            };
        }

        /// <summary>
        /// Create log writer contract from log relay.
        /// </summary>
        /// <param name="writer">Writer to create contract than represents it.</param>
        /// <returns>
        /// The instance of contract.
        /// </returns>
        public static LogWriterContract Create(Relay writer)
        {
            Contract.ArgumentNotNull(writer, nameof(writer));
            // A relay saves no severity mask; its severities depend on its sinks.
            return new LogWriterContract
            {
                Name = writer.Name,
                IsEnabled = writer.IsEnabled,
                Type = LogWriterType.Relay,
                Properties = new [] { new LogWriterPropertyContract
                {
                    Name = NameOf<Relay>.Member(t => t.Prefix),
                    Value = VariantContract.Create(writer.Prefix, VariantType.String)
                }}
            };
        }

        /// <summary>
        /// Create log writer contract from collector.
        /// </summary>
        /// <param name="writer">Writer to create contract than represents it.</param>
        /// <returns>
        /// The instance of contract.
        /// </returns>
        public static LogWriterContract Create(Collector writer)
        {
            Contract.ArgumentNotNull(writer, nameof(writer));
            return new LogWriterContract
            {
                Name = writer.Name,
                SeverityMask = MakeMask(writer),
                Type = LogWriterType.Collector,
                Properties = writer.Properties
                    .Select(property => new LogWriterPropertyContract
                    {
                        Name = property.Name,
                        Value = VariantContract.Create(property.Value)
                    }).ToArray()
            };
        }

        /// <summary>
        /// The bit layout must match SeverityToMask in SeverityMap, or a saved mask would restore
        /// different severities.
        /// </summary>
        private static int MakeMask(ILogWriter writer, Severity severity)
        {
            if (!writer.IsEnabled(severity))
            {
                return 0;
            }

            return 1 << (int) severity;
        }

        private static int MakeMask(ILogWriter writer)
        {
            // For an Originator the mask also reflects the wrapped writer, because IsEnabled
            // combines both, so restoring it can switch off severities that were on in its own
            // map.
            return MakeMask(writer, Severity.Debug) | MakeMask(writer, Severity.Error) |
                   MakeMask(writer, Severity.Informational) | MakeMask(writer, Severity.Notice) |
                   MakeMask(writer, Severity.Warning);
        }
    }
}
