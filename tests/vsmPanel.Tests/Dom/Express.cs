using System.Text;
using vsmPanel.Transport;

namespace vsmPanel.Tests.Dom;

/// <summary>
/// Writes express records as the server does: a 10-byte header (Length, Flags, ContentId, Type),
/// then the data; a container's data is its content length, identifier type and identifier.
/// </summary>
internal static class Express
{
    private static byte[] Record(EExpress id, EExpress type, byte[] data)
    {
        var record = new byte[10 + data.Length];
        BitConverter.GetBytes(record.Length).CopyTo(record, 0);
        BitConverter.GetBytes((ushort)1).CopyTo(record, 4); // strings in UTF-8
        BitConverter.GetBytes((short)id).CopyTo(record, 6);
        BitConverter.GetBytes((ushort)type).CopyTo(record, 8);
        data.CopyTo(record, 10);
        return record;
    }

    private static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

    public static byte[] Str(EExpress id, string value) =>
        Record(id, EExpress.eeExpressType_String, Encoding.UTF8.GetBytes(value).Append((byte)0).ToArray());

    public static byte[] Int(EExpress id, int value) => Record(id, EExpress.eeExpressType_Integer, Ints(value));

    public static byte[] UInt(EExpress id, uint value) => Record(id, EExpress.eeExpressType_UnsignedInteger, BitConverter.GetBytes(value));

    public static byte[] Rsn(EExpress id, ulong value) => Record(id, EExpress.eeExpressType_ObjectSerialNumber, BitConverter.GetBytes(value));

    public static byte[] Bool(EExpress id, bool value) => Record(id, EExpress.eeExpressType_Bool, [(byte)(value ? 1 : 0)]);

    public static byte[] Guid(EExpress id, Guid value) => Record(id, EExpress.eeExpressType_GUID, value.ToByteArray());

    public static byte[] Size(EExpress id, int width, int height) => Record(id, EExpress.eeExpressType_Size, Ints(width, height));

    public static byte[] Rect(EExpress id, int left, int top, int right, int bottom) =>
        Record(id, EExpress.eeExpressType_Rectangle, Ints(left, top, right, bottom));

    /// <summary>COLORREF order: red, green, blue, unused.</summary>
    public static byte[] Rgb(EExpress id, byte r, byte g, byte b) => Record(id, EExpress.eeExpressType_RGB, [r, g, b, 0]);

    public static byte[] Container(EExpress id, params byte[][] children) => Build(id, [0, 0], children);

    public static byte[] Container(EExpress id, ulong rsn, params byte[][] children) =>
        Build(id, [.. BitConverter.GetBytes((ushort)EExpress.eeExpressType_ObjectSerialNumber), .. BitConverter.GetBytes(rsn)], children);

    public static byte[] Indexed(EExpress id, uint index, params byte[][] children) =>
        Build(id, [.. BitConverter.GetBytes((ushort)EExpress.eeExpressType_UnsignedInteger), .. BitConverter.GetBytes(index)], children);

    /// <summary>The content length counts from the container's own header to the end of its last child.</summary>
    private static byte[] Build(EExpress id, byte[] identifier, byte[][] children)
    {
        var content = children.SelectMany(child => child).ToArray();
        var header = Record(id, EExpress.eeExpressType_Container, new byte[4 + identifier.Length]);
        BitConverter.GetBytes(header.Length + content.Length).CopyTo(header, 10);
        identifier.CopyTo(header, 14);
        return [.. header, .. content];
    }

    /// <summary>
    /// Builds the tree of the records; trailing spare bytes keep the reader's look-ahead at the
    /// identifier of the last record inside the array, as the frame's CRC and EOF bytes do on the wire.
    /// </summary>
    public static ExpressNode Tree(params byte[][] records)
    {
        var data = records.SelectMany(record => record).ToArray();
        return ExpressNode.BuildTree(new ExpressReader([.. data, .. new byte[16]], 0, data.Length));
    }
}
