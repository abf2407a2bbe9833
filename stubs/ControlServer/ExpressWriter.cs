using System.Text;
using vsmPanel;

namespace ControlServer;

/// <summary>
/// Writes express records as vsmPanel.Transport.ExpressReader reads them: a 10-byte little-endian
/// header (int32 record length, uint16 flags, int16 content id, uint16 type) and the data. A
/// container's header record holds the int32 content length (from its own header to the end of its
/// last descendant) and its identifier (type, then a uint32 index or a uint64 RSN); its children
/// follow it.
/// </summary>
internal sealed class ExpressWriter
{
    private const ushort Utf8Flag = 1;
    private readonly MemoryStream _stream = new();
    private readonly BinaryWriter _writer;
    private readonly Stack<long> _open = new();

    public ExpressWriter() => _writer = new BinaryWriter(_stream);

    public int Length => (int)_stream.Length;

    public byte[] ToArray()
    {
        if (_open.Count != 0)
            throw new InvalidOperationException("express container left open");
        return _stream.ToArray();
    }

    public ExpressWriter Open(EExpress id) => Open(id, EExpress.eeExpressType_Unknown, 0);

    public ExpressWriter OpenIndex(EExpress id, int index) => Open(id, EExpress.eeExpressType_UnsignedInteger, (ulong)(uint)index);

    public ExpressWriter OpenRsn(EExpress id, ulong rsn) => Open(id, EExpress.eeExpressType_ObjectSerialNumber, rsn);

    public ExpressWriter Close()
    {
        var start = _open.Pop();
        var end = _stream.Position;
        _stream.Position = start + 10;
        _writer.Write((int)(end - start));
        _stream.Position = end;
        return this;
    }

    public ExpressWriter Str(EExpress id, string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value ?? "");
        Header(id, EExpress.eeExpressType_String, bytes.Length + 1, Utf8Flag);
        _writer.Write(bytes);
        _writer.Write((byte)0);
        return this;
    }

    public ExpressWriter Int(EExpress id, int value)
    {
        Header(id, EExpress.eeExpressType_Integer, 4);
        _writer.Write(value);
        return this;
    }

    public ExpressWriter UInt(EExpress id, uint value)
    {
        Header(id, EExpress.eeExpressType_UnsignedInteger, 4);
        _writer.Write(value);
        return this;
    }

    public ExpressWriter Long(EExpress id, long value)
    {
        Header(id, EExpress.eeExpressType_Long, 8);
        _writer.Write(value);
        return this;
    }

    public ExpressWriter ULong(EExpress id, ulong value)
    {
        Header(id, EExpress.eeExpressType_UnsignedLong, 8);
        _writer.Write(value);
        return this;
    }

    public ExpressWriter Rsn(EExpress id, ulong value)
    {
        Header(id, EExpress.eeExpressType_ObjectSerialNumber, 8);
        _writer.Write(value);
        return this;
    }

    public ExpressWriter Bool(EExpress id, bool value)
    {
        Header(id, EExpress.eeExpressType_Bool, 1);
        _writer.Write((byte)(value ? 1 : 0));
        return this;
    }

    public ExpressWriter Guid(EExpress id, Guid value)
    {
        Header(id, EExpress.eeExpressType_GUID, 16);
        _writer.Write(value.ToByteArray());
        return this;
    }

    /// <summary>Four bytes as a Windows COLORREF: red, green, blue, one unused byte.</summary>
    public ExpressWriter Rgb(EExpress id, byte red, byte green, byte blue)
    {
        Header(id, EExpress.eeExpressType_RGB, 4);
        _writer.Write(new[] { red, green, blue, (byte)0 });
        return this;
    }

    /// <summary>Two int32: width, height.</summary>
    public ExpressWriter Size(EExpress id, int width, int height)
    {
        Header(id, EExpress.eeExpressType_Size, 8);
        _writer.Write(width);
        _writer.Write(height);
        return this;
    }

    /// <summary>Four int32: left, top, right, bottom.</summary>
    public ExpressWriter Rect(EExpress id, int[] xywh)
    {
        Header(id, EExpress.eeExpressType_Rectangle, 16);
        _writer.Write(xywh[0]);
        _writer.Write(xywh[1]);
        _writer.Write(xywh[0] + xywh[2]);
        _writer.Write(xywh[1] + xywh[3]);
        return this;
    }

    private ExpressWriter Open(EExpress id, EExpress identifierType, ulong identifier)
    {
        var identifierSize = identifierType switch
        {
            EExpress.eeExpressType_UnsignedInteger => 4,
            EExpress.eeExpressType_ObjectSerialNumber => 8,
            _ => 0,
        };
        _open.Push(_stream.Position);
        Header(id, EExpress.eeExpressType_Container, 4 + 2 + identifierSize);
        _writer.Write(0); // content length, set by Close
        _writer.Write((ushort)identifierType);
        if (identifierSize == 4)
            _writer.Write((uint)identifier);
        else if (identifierSize == 8)
            _writer.Write(identifier);
        return this;
    }

    private void Header(EExpress id, EExpress type, int dataLength, ushort flags = 0)
    {
        _writer.Write(10 + dataLength);
        _writer.Write(flags);
        _writer.Write((short)(int)id);
        _writer.Write((ushort)type);
    }
}
