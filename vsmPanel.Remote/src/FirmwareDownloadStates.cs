/*
 * Firmware download stages; Error is explicitly -1, the rest count from 0.
 */
namespace vsmPanel.Remote
{
    internal enum FirmwareDownloadStates
    {
        Request,
        Attention,
        Erase,
        Write,
        Done,
        Reset,
        Error = -1,
    }
}
