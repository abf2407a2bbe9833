using System;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// The two bytes after the header length of a package the host sends.
    /// </summary>
    [Flags]
    public enum PackageFlags : ushort
    {
        /// <summary>
        /// The package holds all fields of the device, so the receiver drops what it knew before.
        /// </summary>
        Complete = 0x01,

        /// <summary>
        /// The package holds field types and their literals instead of values.
        /// </summary>
        TypeInfo = 0x02
    }
}
