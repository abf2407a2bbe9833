namespace vsmPanel.Discovery
{
    /// <summary>
    /// The type byte of a field, numbered as in the field comments of DiscoverableHost (string 4,
    /// IP address 5, MAC address 6, bool 7, enum 8).
    /// </summary>
    public enum FieldType : byte
    {
        Byte = 1,
        Word = 2,
        Dword = 3,
        String = 4,
        IPAddress = 5,
        MacAddress = 6,
        Bool = 7,
        Enum = 8
    }
}
