using System;
using System.Collections.Generic;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// Describes an enum field: its id and the names of its values.
    /// </summary>
    public class FieldTypeInfo
    {
        public FieldTypeInfo(byte fieldId, IEnumerable<Tuple<string, byte>> literals)
        {
            FieldId = fieldId;
            Literals = literals;
        }

        public byte FieldId { get; private set; }

        /// <summary>
        /// Name and value of each literal.
        /// </summary>
        public IEnumerable<Tuple<string, byte>> Literals { get; private set; }
    }
}
