namespace vsmPanel.Lib.Security;

/// <summary>
/// Table-driven CRCs in their reflected (LSB-first) form. CrcCCITT16 is the X.25/PPP FCS-16
/// (polynomial 0x1021 reflected to 0x8408): started at 0xFFFF over data followed by its
/// complemented CRC, low byte first, it ends at the residue 0xF0B8 that S101 frames are checked
/// against. CrcCCITT32 uses polynomial 0x04C11DB7 reflected to 0xEDB88320. Neither function
/// applies a final XOR; the caller chooses the start value and any complement.
/// </summary>
public static class Crc
{
    private static readonly ushort[] s_table16 = CreateTable16();

    private static readonly uint[] s_table32 = CreateTable32();

    public static ushort CrcCCITT16(ushort crc, byte value)
    {
        return (ushort)((crc >> 8) ^ s_table16[(crc ^ value) & 0xFF]);
    }

    public static ushort CrcCCITT16(ushort crc, byte[] data, int offset, int length)
    {
        for (int i = offset; i < offset + length; ++i)
        {
            crc = CrcCCITT16(crc, data[i]);
        }
        return crc;
    }

    public static uint CrcCCITT32(uint crc, byte value)
    {
        return (crc >> 8) ^ s_table32[(crc ^ value) & 0xFF];
    }

    private static ushort[] CreateTable16()
    {
        ushort[] table = new ushort[256];
        for (int i = 0; i < 256; ++i)
        {
            int crc = i;
            for (int bit = 0; bit < 8; ++bit)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            table[i] = (ushort)crc;
        }
        return table;
    }

    private static uint[] CreateTable32()
    {
        uint[] table = new uint[256];
        for (uint i = 0; i < 256; ++i)
        {
            uint crc = i;
            for (int bit = 0; bit < 8; ++bit)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            table[i] = crc;
        }
        return table;
    }
}
