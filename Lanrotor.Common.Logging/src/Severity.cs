/*
 * Defines five log severity levels that data contract serialization writes by member name.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Common.Logging
{
    [DataContract]
    public enum Severity
    {
        /// <summary>
        /// Implicit values run 0 to 4, Debug through Error.
        /// </summary>
        [EnumMember]
        Debug,
        [EnumMember]
        Informational,
        [EnumMember]
        Notice,
        [EnumMember]
        Warning,
        [EnumMember]
        Error
    }
}
