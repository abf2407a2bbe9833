namespace vsmPanel.Remote;

/// <summary>
/// Describes received S101 messages for the log.
/// </summary>
internal static class MessageParser
{
    /// <summary>
    /// Names the command of a received message (rxMessage[2]) and gives it with its sub-code
    /// (rxMessage[3]) in hex, e.g. "Express 0x52/0x00".
    /// </summary>
    public static string GetOpCodeDescription(byte[] rxMessage)
    {
        var name = rxMessage[2] switch
        {
            0x00 => "GUID enquiry",
            0x01 => "Reset enquiry",
            0x05 => "Firmware",
            0x0F => "Com",
            0x10 => "Information enquiry",
            0x11 => "Authentication",
            0x30 => "Notification list",
            0x40 => "Picture",
            0x50 => "Encoding",
            0x52 => "Express",
            0x53 => "S101 tunnel",
            0x54 => "Raw data resource",
            0x55 => "Kill DST processing",
            _ => "Unknown",
        };

        return $"{name} 0x{rxMessage[2]:X2}/0x{rxMessage[3]:X2}";
    }
}
