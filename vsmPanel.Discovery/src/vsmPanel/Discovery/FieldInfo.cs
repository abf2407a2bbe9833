namespace vsmPanel.Discovery
{
    /// <summary>
    /// One field of a discovery package. Custom fields (FieldId.IsCustom) need a name.
    /// </summary>
    public class FieldInfo
    {
        public FieldInfo(FieldType type, byte id, FieldFlags flags, string name, object value)
        {
            Type = type;
            Id = id;
            Flags = flags;
            Name = name;
            Value = value;
        }

        public FieldType Type { get; private set; }
        public byte Id { get; private set; }
        public FieldFlags Flags { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// bool, byte, ushort, uint, string, IPAddress or byte[6], by Type.
        /// </summary>
        public object Value { get; private set; }
    }
}
