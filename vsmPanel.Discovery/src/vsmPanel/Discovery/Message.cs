namespace vsmPanel.Discovery
{
    /// <summary>
    /// The request code in byte 7 of a discovery request.
    /// </summary>
    public enum Message : byte
    {
        GetProperties = 0x01,
        SetProperties = 0x02,
        RequestTypeInfo = 0x03,
        ResetDevice = 0x04
    }
}
