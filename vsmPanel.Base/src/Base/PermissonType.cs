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
        FirmwareDownload = 0x01,

        /// <summary>
        /// Installing an update that the server offers.
        /// </summary>
        Update = 0x02,

        /// <summary>
        /// Granted by the firmware-available button of the main window.
        /// </summary>
        VsmInternal = 0x04,

        /// <summary>
        /// Granted by the update button of a panel page.
        /// </summary>
        FirmwareUpdate = 0x08,

        /// <summary>
        /// Changing the local configuration.
        /// </summary>
        EditConfiguration = 0x10
    }
}
