/*
 * Builds an Express byte frame by hand and checks that ExpressNode.BuildTree and
 * ExpressToXmlConverter read it back the same way. Record and Container lay out leaves and nested
 * containers. Panel holds one leaf of each value type plus a nested container, and Frame adds a
 * top-level string after it. Each test gets a fresh ExpressReader over a new copy of Frame. The
 * tree tests check ids, container indices, serial numbers and typed values. The XML tests check
 * the element names, attributes and text the converter writes for the same records.
 */
using System.Text;
using System.Xml.Linq;
using vsmPanel;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;
using vsmPanel.Transport;
using Xunit;

namespace vsmPanel.Tests.Transport;

public class ExpressFrameTests
{
    /// <summary>
    /// The GUID goes in through ToByteArray, so the reader must rebuild it in the same byte order
    /// for it to compare equal.
    /// </summary>
    static readonly Guid SomeGuid = new("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");
    /// <summary>
    /// A long that the converter shows as a file time; the last test uses -1 for a long that is not
    /// one.
    /// </summary>
    const long FileTime = 133000000000000000;

    // One record: int32 length (header included), uint16 flags, int16 content id, uint16 type, data.
    static byte[] Record(EExpress id, EExpress type, byte[] data, ushort flags = 0)
    {
        // Ten header bytes come before the data, so a 4-byte int leaf is 14 bytes long.
        var r = new byte[10 + data.Length];
        // The length counts the header too: for the 1-byte bool leaf it is 11.
        BitConverter.GetBytes(r.Length).CopyTo(r, 0);
        BitConverter.GetBytes(flags).CopyTo(r, 4);
        BitConverter.GetBytes((short)id).CopyTo(r, 6);
        BitConverter.GetBytes((ushort)type).CopyTo(r, 8);
        data.CopyTo(r, 10);
        return r;
    }

    // A container's header record holds the byte length of the whole container (header record and
    // children) and its identifier; the children follow it.
    static byte[] Container(EExpress id, EExpress identifierType, byte[] identifier, params byte[][] children)
    {
        // 10 bytes of record header, 4 of content length and 2 of identifier type come before the
        // identifier, so Panel's uint identifier gives 20 and Button's ulong gives 24.
        int headerLength = 10 + 4 + 2 + identifier.Length;
        // The length covers the header record and every child, so Button's is 24 + 14 = 38.
        int contentLength = headerLength + children.Sum(c => c.Length);
        var data = BitConverter.GetBytes(contentLength).Concat(BitConverter.GetBytes((ushort)identifierType)).Concat(identifier).ToArray();
        // The children come after the header record, not inside its data.
        return Record(id, EExpress.eeExpressType_Container, data).Concat(children.SelectMany(c => c)).ToArray();
    }

    /// <summary>
    /// Int32 values back to back in BitConverter byte order, as the Size, Point and Rectangle
    /// records hold them.
    /// </summary>
    static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();

    /// <summary>
    /// Panel's identifier 3 becomes its Index. The values are chosen to show sign and width
    /// mistakes, such as -5 in a signed byte and 3000000000 in a uint. The nested Button container
    /// comes last, making 19 children.
    /// </summary>
    static readonly byte[] Panel = Container(EExpress.eeExpress_Panel, EExpress.eeExpressType_UnsignedInteger, BitConverter.GetBytes(3u),
        Record(EExpress.eeExpress_View, EExpress.eeExpressType_String, Encoding.UTF8.GetBytes("Studio ä\0"), flags: 1),
        Record(EExpress.eeExpress_Target, EExpress.eeExpressType_Byte, new[] { unchecked((byte)-5) }),
        Record(EExpress.eeExpress_Targets, EExpress.eeExpressType_UnsignedByte, new byte[] { 200 }),
        Record(EExpress.eeExpress_Source, EExpress.eeExpressType_Short, BitConverter.GetBytes((short)-1234)),
        Record(EExpress.eeExpress_Sources, EExpress.eeExpressType_UnsignedShort, BitConverter.GetBytes((ushort)54321)),
        Record(EExpress.eeExpress_Entry, EExpress.eeExpressType_Integer, BitConverter.GetBytes(-123456)),
        Record(EExpress.eeExpress_Signal, EExpress.eeExpressType_UnsignedInteger, BitConverter.GetBytes(3000000000u)),
        Record(EExpress.eeExpress_Labels, EExpress.eeExpressType_Long, BitConverter.GetBytes(FileTime)),
        Record(EExpress.eeExpress_Family, EExpress.eeExpressType_UnsignedLong, BitConverter.GetBytes(0xFEDCBA9876543210UL)),
        Record(EExpress.eeExpress_Mode, EExpress.eeExpressType_Bool, new byte[] { 1 }),
        Record(EExpress.eeExpress_Size, EExpress.eeExpressType_Size, Ints(640, 480)),
        Record(EExpress.eeExpress_Point, EExpress.eeExpressType_Point, Ints(12, -7)),
        Record(EExpress.eeExpress_Position, EExpress.eeExpressType_Rectangle, Ints(10, 20, 110, 70)),
        Record(EExpress.eeExpress_Object, EExpress.eeExpressType_ObjectSerialNumber, BitConverter.GetBytes(0xABCDEFUL)),
        Record(EExpress.eeExpress_GUID, EExpress.eeExpressType_GUID, SomeGuid.ToByteArray()),
        Record(EExpress.eeExpress_Layers, EExpress.eeExpressType_RGB, new byte[] { 0x11, 0x22, 0x33, 0 }),
        Record(EExpress.eeExpress_Commands, EExpress.eeExpressType_ByteArray, new byte[] { 1, 2, 3, 4, 5 }),
        Record(EExpress.eeExpress_Timer, EExpress.eeExpressType_Double, BitConverter.GetBytes(3.25)),
        Container(EExpress.eeExpress_Button, EExpress.eeExpressType_ObjectSerialNumber, BitConverter.GetBytes(0x1A2BUL),
            Record(EExpress.eeExpress_Scope, EExpress.eeExpressType_Integer, BitConverter.GetBytes(42))));

    /// <summary>
    /// Recording comes after Panel's last byte, so the reader must end Panel at its stated length
    /// and go on at the top level.
    /// </summary>
    static readonly byte[] Frame = Panel.Concat(Record(EExpress.eeExpress_Recording, EExpress.eeExpressType_String, Encoding.ASCII.GetBytes("end\0"))).ToArray();

    // Like a receive buffer, the array runs on past the frame: the reader looks at identifier bytes
    // behind a short leaf.
    static ExpressReader Reader() => new(Frame.Concat(new byte[32]).ToArray(), 0, Frame.Length);

    [Fact]
    public void BuildTree_ReadsIdsTypesIndicesAndValues()
    {
        ExpressNode root = ExpressNode.BuildTree(Reader());

        // Only Panel and Recording are at the top level; Button and the leaves stay inside Panel.
        Assert.Equal(new[] { EExpress.eeExpress_Panel, EExpress.eeExpress_Recording }, root.Select(n => n.Id));
        Assert.Equal("end", root[EExpress.eeExpress_Recording].GetValue<string>());

        ExpressNode panel = root[EExpress.eeExpress_Panel];
        Assert.True(panel.IsContainer);
        Assert.Equal(3, panel.Index);
        Assert.Equal(19, panel.Count);
        // The trailing null is dropped, and the UTF-8 bytes decode to the ä.
        Assert.Equal("Studio ä", panel[EExpress.eeExpress_View].GetValue<string>());
        // The byte 0xFB, written for -5, must read back as a signed byte.
        Assert.Equal((sbyte)-5, panel[EExpress.eeExpress_Target].GetValue<sbyte>());
        Assert.Equal((byte)200, panel[EExpress.eeExpress_Targets].GetValue<byte>());
        Assert.Equal((short)-1234, panel[EExpress.eeExpress_Source].GetValue<short>());
        Assert.Equal((ushort)54321, panel[EExpress.eeExpress_Sources].GetValue<ushort>());
        Assert.Equal(-123456, panel[EExpress.eeExpress_Entry].GetValue<int>());
        Assert.Equal(3000000000u, panel[EExpress.eeExpress_Signal].GetValue<uint>());
        Assert.Equal(FileTime, panel[EExpress.eeExpress_Labels].GetValue<long>());
        Assert.Equal(0xFEDCBA9876543210UL, panel[EExpress.eeExpress_Family].GetValue<ulong>());
        Assert.True(panel[EExpress.eeExpress_Mode].GetValue<bool>());
        Assert.Equal(new IntegerSize(640, 480), panel[EExpress.eeExpress_Size].GetValue<IntegerSize>());
        Assert.Equal(new IntegerPoint(12, -7), panel[EExpress.eeExpress_Point].GetValue<IntegerPoint>());
        // The record is written as 10, 20, 110, 70 and read as 10, 20 with a size of 100 by 50
        // (110 − 10 and 70 − 20).
        Assert.Equal(new IntegerRect(10, 20, 100, 50), panel[EExpress.eeExpress_Position].GetValue<IntegerRect>());
        Assert.Equal(0xABCDEFUL, panel[EExpress.eeExpress_Object].GetValue<ulong>());
        Assert.Equal(SomeGuid, panel[EExpress.eeExpress_GUID].GetValue<Guid>());
        // The stored bytes are 0x11, 0x22, 0x33 and 0; the zero fourth byte still gives an alpha
        // of 255.
        ColorArgb color = panel[EExpress.eeExpress_Layers].GetValue<ColorArgb>();
        Assert.Equal((255, 0x11, 0x22, 0x33), (color.A, color.R, color.G, color.B));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, panel[EExpress.eeExpress_Commands].GetValue<byte[]>());
        Assert.Equal(3.25, panel[EExpress.eeExpress_Timer].GetValue<double>());
        Assert.Equal(EExpress.eeExpressType_Rectangle, panel[EExpress.eeExpress_Position].Type);

        ExpressNode button = panel[EExpress.eeExpress_Button];
        Assert.True(button.IsContainer);
        // An ObjectSerialNumber identifier sets Rsn and leaves Index at -1, while Panel's uint
        // identifier gave Index 3.
        Assert.Equal((0x1A2BUL, -1), (button.Rsn, button.Index));
        Assert.Equal(42, Assert.Single(button).GetValue<int>());
    }

    [Fact]
    public void GetValue_RequiresTheExactLeafType()
    {
        ExpressNode entry = ExpressNode.BuildTree(Reader())[EExpress.eeExpress_Panel][EExpress.eeExpress_Entry];

        // GetValue does not widen an Integer leaf to long; GetValueAsLong does.
        Assert.Throws<ArgumentException>(() => entry.GetValue<long>());
        Assert.Equal(-123456L, entry.GetValueAsLong());
    }

    // Element and type names are the enum names without their prefixes; codes may carry more than
    // one name, so the expected name is taken from the enum.
    static string Name(EExpress id) => id.ToString().Replace("eeExpress_", "").Replace("eeExpressType_", "");

    [Fact]
    public void ExpressToXml_WritesContainersAsElementsAndLeavesWithTheirType()
    {
        // Convert returns XML text for the whole frame under one root element.
        XElement root = XElement.Parse(ExpressToXmlConverter.Convert(Reader()));

        Assert.Equal(new[] { Name(EExpress.eeExpress_Panel), Name(EExpress.eeExpress_Recording) }, root.Elements().Select(e => e.Name.LocalName));
        XElement panel = root.Element(Name(EExpress.eeExpress_Panel));
        // bytelength is the container's whole size, header record and children, which is what
        // Panel.Length counts.
        Assert.Equal(("true", Panel.Length.ToString(), "3"),
            ((string)panel.Attribute("iscontainer"), (string)panel.Attribute("bytelength"), (string)panel.Attribute("objectid")));

        string Leaf(EExpress id, EExpress type)
        {
            XElement e = panel.Element(Name(id));
            Assert.Equal(Name(type), (string)e.Attribute("type"));
            return e.Value;
        }
        Assert.Equal("Studio ä", Leaf(EExpress.eeExpress_View, EExpress.eeExpressType_String));
        Assert.Equal("-5", Leaf(EExpress.eeExpress_Target, EExpress.eeExpressType_Byte));
        Assert.Equal("200", Leaf(EExpress.eeExpress_Targets, EExpress.eeExpressType_UnsignedByte));
        Assert.Equal("-1234", Leaf(EExpress.eeExpress_Source, EExpress.eeExpressType_Short));
        Assert.Equal("54321", Leaf(EExpress.eeExpress_Sources, EExpress.eeExpressType_UnsignedShort));
        Assert.Equal("-123456", Leaf(EExpress.eeExpress_Entry, EExpress.eeExpressType_Integer));
        Assert.Equal("3000000000", Leaf(EExpress.eeExpress_Signal, EExpress.eeExpressType_UnsignedInteger));
        // Only the number and the start of the file-time note are checked, not the rendered time
        // that follows.
        Assert.StartsWith(FileTime + " (filetime: ", Leaf(EExpress.eeExpress_Labels, EExpress.eeExpressType_Long));
        Assert.Equal("18364758544493064720", Leaf(EExpress.eeExpress_Family, EExpress.eeExpressType_UnsignedLong));
        Assert.Equal("True", Leaf(EExpress.eeExpress_Mode, EExpress.eeExpressType_Bool));
        Assert.Equal("640;480", Leaf(EExpress.eeExpress_Size, EExpress.eeExpressType_Size));
        Assert.Equal("12;-7", Leaf(EExpress.eeExpress_Point, EExpress.eeExpressType_Point));
        Assert.Equal("10;20;100;50", Leaf(EExpress.eeExpress_Position, EExpress.eeExpressType_Rectangle));
        // A serial number is written as "rsn:" followed by uppercase hex with no leading zeros.
        Assert.Equal("rsn:ABCDEF", Leaf(EExpress.eeExpress_Object, EExpress.eeExpressType_ObjectSerialNumber));
        Assert.Equal(SomeGuid.ToString(), Leaf(EExpress.eeExpress_GUID, EExpress.eeExpressType_GUID));
        Assert.Equal(ColorArgb.FromRgb(0x11, 0x22, 0x33).ToString(), Leaf(EExpress.eeExpress_Layers, EExpress.eeExpressType_RGB));
        // Byte arrays and doubles get an element with a type attribute but empty text.
        Assert.Equal("", Leaf(EExpress.eeExpress_Commands, EExpress.eeExpressType_ByteArray));
        Assert.Equal("", Leaf(EExpress.eeExpress_Timer, EExpress.eeExpressType_Double));

        XElement button = panel.Element(Name(EExpress.eeExpress_Button));
        // A container with a serial-number identifier writes it as objectid in the "rsn:" form,
        // while the uint identifier was written as the bare "3".
        Assert.Equal(("true", "rsn:1A2B"), ((string)button.Attribute("iscontainer"), (string)button.Attribute("objectid")));
        Assert.Equal("42", Assert.Single(button.Elements(Name(EExpress.eeExpress_Scope))).Value);
        Assert.Equal("end", root.Element(Name(EExpress.eeExpress_Recording)).Value);
    }

    [Fact]
    public void ExpressToXml_PrintsALongThatIsNoFileTimeAsItsNumber()
    {
        // -1 sets all 64 bits and is not taken as a file time, so it is printed as a plain number.
        byte[] record = Record(EExpress.eeExpress_Labels, EExpress.eeExpressType_Long, BitConverter.GetBytes(-1L));

        // The array is padded with 32 zero bytes as in Reader(), and the record is the only
        // top-level element.
        XElement root = XElement.Parse(ExpressToXmlConverter.Convert(new ExpressReader(record.Concat(new byte[32]).ToArray(), 0, record.Length)));

        Assert.Equal("-1", root.Element(Name(EExpress.eeExpress_Labels)).Value);
    }
}
