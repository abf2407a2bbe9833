using System.Runtime.Serialization;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Serialization
{
    /// <summary>
    /// Represents a serialization contract for log writer property.
    /// </summary>
    [DataContract]
    public sealed class LogWriterPropertyContract : ILogWriterProperty
    {
        /// <summary>
        /// Gets or sets name of property.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets property value.
        /// </summary>
        [DataMember]
        public VariantContract Value { get; set; }

        string ILogWriterProperty.Name => this.Name;

        /// <summary>
        /// The Value contract must not be null when read through the interface, because ToVariant
        /// is called on it directly.
        /// </summary>
        Variant ILogWriterProperty.Value => this.Value.ToVariant();
    }
}
