using static System.Environment;

namespace vsmPanel.Base
{
    /// <summary>
    /// Product constants;
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The name of the product.
        /// </summary>
        public const string ProductName = "Virtual Studio Manager";

        /// <summary>
        /// The filename of update excutable. This file will be used in the installation.
        /// </summary>
        public const string UpdateExecutableFilename = "vsmPanel.Update.exe";

        /// <summary>
        /// The filename of update program. This file will be used in the installation.
        /// </summary>
        public const string UpdateFilename = "Update.pFL";

        /// <summary>
        /// Gets the block size of firmware downloading.
        /// </summary>
        public const ushort FirmwareDownloadFlashBlockSize = 8 * 1024;

        /// <summary>
        /// The registry key string of the product in 32bit program on normal Windows 32bit platfrom and 64bit program on Wow64.
        /// </summary>
        public const string ProductNormalRegistryString = @"HKEY_LOCAL_MACHINE\SOFTWARE\VirtualStudioManager\vsmPanel";

        /// <summary>
        /// The registry key string of the product in 32bit program on 64 bit platform.
        /// </summary>
        public const string ProductWownodeRegistryString = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\VirtualStudioManager\vsmPanel";

        /// <summary>
        /// The resource ID of mutex for update firmware.
        /// </summary>
        public const string FirmwareUpdateMutex = @"Global\vsmPanel.FirmwareUpdateMutex";

        /// <summary>
        /// The broadcast address.
        /// </summary>
        public const string BroadcastAddress = "255.255.255.255";
    }
}
