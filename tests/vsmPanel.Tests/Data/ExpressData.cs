using System.Text;
using vsmPanel;
using vsmPanel.Data;
using vsmPanel.Transport;

namespace vsmPanel.Tests.Data;

/// <summary>
/// Builds express records as the server sends them (10-byte header: int32 length, uint16 flags,
/// int16 content id, uint16 type; containers carry their content length and identifier) and reads
/// them back into the node tree the holders take.
/// </summary>
internal static class Ex
{
    public static byte[] Str(EExpress id, string value) => Record(id, EExpress.eeExpressType_String, Encoding.UTF8.GetBytes(value + "\0"), flags: 1);
    public static byte[] Int(EExpress id, int value) => Record(id, EExpress.eeExpressType_Integer, BitConverter.GetBytes(value));
    public static byte[] UInt(EExpress id, uint value) => Record(id, EExpress.eeExpressType_UnsignedInteger, BitConverter.GetBytes(value));
    public static byte[] Long(EExpress id, long value) => Record(id, EExpress.eeExpressType_Long, BitConverter.GetBytes(value));
    public static byte[] Rsn(EExpress id, ulong value) => Record(id, EExpress.eeExpressType_ObjectSerialNumber, BitConverter.GetBytes(value));
    public static byte[] Bool(EExpress id, bool value) => Record(id, EExpress.eeExpressType_Bool, new[] { (byte)(value ? 1 : 0) });
    public static byte[] Rgb(EExpress id, byte r, byte g, byte b) => Record(id, EExpress.eeExpressType_RGB, new[] { r, g, b, (byte)0 });
    public static byte[] Time(EExpress id, DateTime local) => Long(id, local.ToFileTime());

    /// <summary>A container identified by an object serial number.</summary>
    public static byte[] Obj(EExpress id, ulong rsn, params byte[][] children) =>
        Container(id, EExpress.eeExpressType_ObjectSerialNumber, BitConverter.GetBytes(rsn), children);

    /// <summary>A container identified by an index.</summary>
    public static byte[] Indexed(EExpress id, uint index, params byte[][] children) =>
        Container(id, EExpress.eeExpressType_UnsignedInteger, BitConverter.GetBytes(index), children);

    /// <summary>A container without identifier.</summary>
    public static byte[] List(EExpress id, params byte[][] children) =>
        Container(id, EExpress.eeExpressType_Unknown, Array.Empty<byte>(), children);

    /// <summary>The tree of a message holding the given top-level records.</summary>
    public static ExpressNode Tree(params byte[][] records)
    {
        var frame = records.SelectMany(r => r).ToArray();
        // The buffer runs on past the frame, as a receive buffer does: the reader looks at
        // identifier bytes behind a short leaf.
        return ExpressNode.BuildTree(new ExpressReader(frame.Concat(new byte[32]).ToArray(), 0, frame.Length));
    }

    /// <summary>The node of a single top-level record.</summary>
    public static ExpressNode Node(byte[] record) => Tree(record).Single();

    static byte[] Container(EExpress id, EExpress identifierType, byte[] identifier, byte[][] children)
    {
        var headerLength = 10 + 4 + 2 + identifier.Length;
        var contentLength = headerLength + children.Sum(c => c.Length);
        var data = BitConverter.GetBytes(contentLength).Concat(BitConverter.GetBytes((ushort)identifierType)).Concat(identifier).ToArray();
        return Record(id, EExpress.eeExpressType_Container, data).Concat(children.SelectMany(c => c)).ToArray();
    }

    static byte[] Record(EExpress id, EExpress type, byte[] data, ushort flags = 0)
    {
        var record = new byte[10 + data.Length];
        BitConverter.GetBytes(record.Length).CopyTo(record, 0);
        BitConverter.GetBytes(flags).CopyTo(record, 4);
        BitConverter.GetBytes((short)id).CopyTo(record, 6);
        BitConverter.GetBytes((ushort)type).CopyTo(record, 8);
        data.CopyTo(record, 10);
        return record;
    }
}

/// <summary>Collects what a read registers for refresh, as the kernel's collector does per frame.</summary>
internal sealed class Collector : IRefreshableCollector
{
    public List<IRefreshable> Refreshables { get; } = new();

    public void AddRefreshable(IRefreshable refreshable) => Refreshables.Add(refreshable);
}
