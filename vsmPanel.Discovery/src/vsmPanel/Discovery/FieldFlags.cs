using System;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// The flags byte of a field; read-only fields carry 128.
    /// </summary>
    [Flags]
    public enum FieldFlags : byte
    {
        /// <summary>
        /// Shown in hexadecimal.
        /// </summary>
        Hex = 0x02,

        /// <summary>
        /// Shown as a button, as colours are.
        /// </summary>
        Button = 0x04,

        /// <summary>
        /// Belongs to the field before it, so a package is never split in front of it.
        /// </summary>
        Child = 0x08,

        /// <summary>
        /// A named value of the enum field before it.
        /// </summary>
        Literal = 0x10,

        ReadOnly = 0x80
    }
}
