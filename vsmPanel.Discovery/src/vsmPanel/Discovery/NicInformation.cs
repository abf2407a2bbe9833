using System;
using System.Net;

namespace vsmPanel.Discovery
{
    /// <summary>
    /// The IPv4 settings of one network adapter, which is known by its MAC address.
    /// </summary>
    public class NicInformation : ICloneable
    {
        public NicInformation(byte[] macAddress)
        {
            MacAddress = macAddress;
        }

        public byte[] MacAddress { get; private set; }
        public IPAddress Address { get; set; }
        public IPAddress AddressMask { get; set; }
        public IPAddress GatewayAddress { get; set; }
        public bool IsDhcpEnabled { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
