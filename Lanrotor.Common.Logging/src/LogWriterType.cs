/*
 * Data-contract enum of log writer kinds, serializable by name; Unknown is the zero default.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Common.Logging
{
    [DataContract]
    public enum LogWriterType
    {
        [EnumMember]
        Unknown,
        [EnumMember]
        Originator,
        [EnumMember]
        Relay,
        [EnumMember]
        Collector
    }
}
