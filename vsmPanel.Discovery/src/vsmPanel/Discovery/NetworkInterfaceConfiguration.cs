using System;
using System.Linq;
using System.Management;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// Applies a discovery client's IP settings to the adapter through WMI.
    /// </summary>
    public static class NetworkInterfaceConfiguration
    {
        /// <summary>
        /// Turns on DHCP, or sets the static address, mask and gateway, on the adapter with the MAC
        /// address of nicInfo.
        /// </summary>
        public static NicResult ConfigureNic(NicInformation nicInfo, ITextSink log)
        {
            string mac = string.Join(":", nicInfo.MacAddress.Select(b => b.ToString("X2")));
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
            {
                foreach (ManagementObject adapter in searcher.Get())
                {
                    using (adapter)
                    {
                        if (!string.Equals((string)adapter["MACAddress"], mac, StringComparison.OrdinalIgnoreCase))
                            continue;

                        if (nicInfo.IsDhcpEnabled)
                            return Invoke(adapter, "EnableDHCP", null, log);

                        NicResult result = Invoke(adapter, "EnableStatic", new object[] { new[] { nicInfo.Address.ToString() }, new[] { nicInfo.AddressMask.ToString() } }, log);
                        if (nicInfo.GatewayAddress != null && Invoke(adapter, "SetGateways", new object[] { new[] { nicInfo.GatewayAddress.ToString() }, new ushort[] { 1 } }, log) == NicResult.RebootRequired)
                            result = NicResult.RebootRequired;
                        return result;
                    }
                }
            }
            throw new InvalidOperationException("No IP-enabled network adapter has the MAC address " + mac);
        }

        private static NicResult Invoke(ManagementObject adapter, string method, object[] args, ITextSink log)
        {
            uint result = (uint)adapter.InvokeMethod(method, args);
            if (log != null)
                log.Print("{0} on {1} returned {2}", method, adapter["Description"], result);
            // 0 is done, 1 done but needing a reboot; any other value is an error code
            if (result > (uint)NicResult.RebootRequired)
                throw new InvalidOperationException(string.Format("{0} failed with WMI error {1}", method, result));
            return (NicResult)result;
        }
    }
}
