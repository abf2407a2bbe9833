/*
 * Restarts the machine by running shutdown with /r and a zero timeout, with no shell and no
 * window.
 */
using System.Diagnostics;

namespace vsmPanel.Discovery
{
    public static class SystemTools
    {
        /// <summary>
        /// Restarts Windows at once.
        /// </summary>
        public static void Reboot()
        {
            Process.Start(new ProcessStartInfo("shutdown", "/r /t 0") { UseShellExecute = false, CreateNoWindow = true });
        }
    }
}
