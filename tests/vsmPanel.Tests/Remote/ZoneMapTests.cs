using System.Net;
using vsmPanel.Remote;
using Xunit;

namespace vsmPanel.Tests.Remote;

public sealed class ZoneMapTests
{
    /// <summary>
    /// An entry with bit 7 set starts a host (bit 0 online, bit 1 primary); one without it adds an
    /// address to the host before it, and is dropped when no host came before.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0x83, 0x00 }, 1, 2, true, true)]
    [InlineData(new byte[] { 0x80, 0x80 }, 2, 1, false, false)]
    [InlineData(new byte[] { 0x03, 0x81 }, 1, 1, false, true)]
    public void ReadsHostsAndTheirAddresses(byte[] flags, int hosts, int addresses, bool primary, bool online)
    {
        var loopback = IPAddress.Loopback.GetAddressBytes();
        byte[] message = [0xFF, 0xFF, 0x0F, 0x02, 1, (byte)flags.Length, .. flags.SelectMany(flag => loopback.Append(flag))];

        var map = new ZoneMap(message);

        Assert.Equal(hosts, map.Hosts.Count);
        Assert.Equal(addresses, map.Hosts[0].Addresses.Count);
        Assert.Equal(primary, map.Hosts[0].IsPrimary);
        Assert.Equal(online, map.Hosts[0].IsOnline);
    }
}
