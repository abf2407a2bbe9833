namespace vsmPanel.Base
{
    /// <summary>
    /// Values are explicit flags starting at 0x01.
    /// </summary>
    public enum PermissonType
    {
        /// <summary>
        /// Firmware Downlad.
        /// </summary>
        FirmwareDownload = 0x01
    }
}
