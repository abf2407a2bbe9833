/*
 * Parses one five-byte record from a byte array: four address bytes starting at index, then a flag
 * byte where bit 0 marks online, bit 1 primary and bit 7 a new host.
 */
using System;
using System.Buffers.Binary;
using System.Net;

namespace vsmPanel.Remote;

internal struct AddressEntry
{
    public AddressEntry(byte[] data, int index)
    {
        Span<byte> address = stackalloc byte[4];
        data.AsSpan(index, 4).CopyTo(address);
        Address = new IPAddress(address);
        index += 4;

        IsOnline = (data[index] & 0x01) != 0;
        IsPrimary = (data[index] & 0x02) != 0;
        IsNewHost = (data[index] & 0x80) != 0;
    }

    public bool IsPrimary { get; }
    public bool IsNewHost { get; }
    public bool IsOnline { get; set; }
    public IPAddress Address { get; }
}
