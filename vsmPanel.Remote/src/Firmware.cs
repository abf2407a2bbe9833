/*
 * Holds an optional firmware version and class, plus a size and CRC value that stay zero when the
 * two-argument constructor is used.
 */
namespace vsmPanel.Remote;

internal sealed class Firmware
{
    public Firmware(ushort? version, ushort? classId) => (Version, ClassID) = (version, classId);

    public Firmware(ushort? version, ushort? classId, uint size, uint crcValue) =>
        (Version, ClassID, Size, CRCValue) = (version, classId, size, crcValue);

    public ushort? Version { get; }
    public ushort? ClassID { get; }
    public uint CRCValue { get; set; }
    public uint Size { get; set; }
}
