/*
 * Tests that a DiscoverableHost bound to the loopback adapter answers UDP discovery requests. Each
 * test builds a host around a Store, sends a hand-built request from a client socket, and parses
 * the one datagram that comes back. Request and Answer encode and check the packet framing: magic
 * bytes, transaction byte, length, checksum and the field list. Store supplies the values the host
 * reports and records any fields the host hands to NotifyFields. Both sides use fixed ports, so
 * the tests fail if another process holds them.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using FieldInfo = vsmPanel.Discovery.FieldInfo;
using System.Text;
using vsmPanel.Discovery;
using Xunit;

namespace vsmPanel.Tests.Discovery;

public class DiscoverableHostTests
{
    /// <summary>
    /// The request sets flag bit 1, so the host answers on ClientPort, where Client binds. xUnit
    /// runs the tests of one class one after another, so these tests never hold the ports at the
    /// same time.
    /// </summary>
    const int HostPort = 50233, ClientPort = 50232;
    /// <summary>
    /// A custom id, so in answers this field carries a length-prefixed name before its data, which
    /// Answer reads into Field.Name.
    /// </summary>
    static readonly byte PanelNumberId = FieldId.Custom(0x01);

    /// <summary>
    /// Supplies the values the host reports for GetProperties, and keeps in Notified every field
    /// given to NotifyFields so the SetProperties test can inspect them.
    /// </summary>
    class Store : IDataExchange
    {
        public string Moniker => "vsmPanel";
        public byte SoftwareId => 0x42;
        public ushort SoftwareVersion => 0x0310;
        public string Location { get; set; } = "Studio 3";
        public string Comment => "Left desk";
        public List<FieldInfo> Notified { get; } = new();

        public IEnumerable<CategorizedFieldInfos> EnquireFields() => new[]
        {
            new CategorizedFieldInfos(4, "Panel", new[] { new FieldInfo(FieldType.Word, PanelNumberId, FieldFlags.ReadOnly, "Panel number", (ushort)7) })
        };

        public IEnumerable<FieldTypeInfo> EnquireTypes() => null;
        public void NotifyFields(IEnumerable<FieldInfo> fields) => Notified.AddRange(fields);
        public void ResetDevice() { }
    }

    /// <summary>
    /// One field parsed from an answer; Data holds only the bytes after the four-byte header and
    /// after any custom name.
    /// </summary>
    record Field(byte Id, FieldType Type, FieldFlags Flags, string Name, byte[] Data)
    {
        /// <summary>
        /// Data starts with a length byte, so { 3, 'a', 'b', 'c' } gives "abc".
        /// </summary>
        public string Text => Encoding.ASCII.GetString(Data, 1, Data[0]);
    }

    // The host is made for the loopback adapter alone, as Create makes one per adapter.
    static DiscoverableHost CreateLoopbackHost(IDataExchange store)
    {
        // First throws if the machine has no loopback interface, so the test fails here before any
        // socket is opened.
        byte[] mac = NetworkInterface.GetAllNetworkInterfaces()
            .First(nif => nif.NetworkInterfaceType == NetworkInterfaceType.Loopback).GetPhysicalAddress().GetAddressBytes();
        // The constructor is non-public, so reflection is needed; the last two arguments are
        // passed as null.
        var host = (DiscoverableHost)Activator.CreateInstance(typeof(DiscoverableHost), BindingFlags.Instance | BindingFlags.NonPublic, null,
            new object[] { new NicInformation(mac) { Address = IPAddress.Loopback }, store, null, null }, null);
        // The host must report a successful Initialize before it can answer; asserting here makes
        // a failed start show up as itself and not as a receive timeout.
        Assert.True((bool)typeof(DiscoverableHost).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, null));
        return host;
    }

    // Request: AC DC t t^23 length:16 header-length message mac:6 flags:16 (bit 0 answers the
    // sender, bit 1 only on the client port) 00 00 00 00 fields 00 checksum.
    static byte[] Request(byte transaction, Message message, params byte[][] fields)
    {
        // The header is 20 bytes: magic, transaction and its mirror, a length placeholder at bytes
        // 4 and 5, header length 20, message, a MAC of six 0xFF bytes, flags 3,0 (both bits set)
        // and four zero bytes.
        var bytes = new List<byte> { 0xAC, 0xDC, transaction, (byte)(transaction ^ 0x23), 0, 0, 20, (byte)message, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 3, 0, 0, 0, 0, 0 };
        bytes.AddRange(fields.SelectMany(f => f));
        // A zero id ends the field list.
        bytes.Add(0);
        // Only the low length byte is written and byte 5 stays 0, so a request must stay under 256
        // bytes. With no fields there are 20 header bytes plus the terminator, 21 in all, so the
        // length is 22.
        bytes[4] = (byte)(bytes.Count + 1); // the length counts the checksum too
        // The checksum is the sum of every earlier byte, including the length just set, truncated
        // to a byte.
        bytes.Add((byte)bytes.Sum(b => b));
        return bytes.ToArray();
    }

    /// <summary>
    /// Reads one datagram, checks its framing, and splits its field list into Field records.
    /// </summary>
    static List<Field> Answer(UdpClient client, byte transaction)
    {
        var remote = new IPEndPoint(IPAddress.Any, 0);
        byte[] packet = client.Receive(ref remote);

        // Answers use magic BC EC and mirror the transaction with 0x43, where requests use 0x23.
        Assert.Equal(new byte[] { 0xBC, 0xEC, transaction, (byte)(transaction ^ 0x43) }, packet.Take(4));
        // The UInt16 at offset 4 is read in machine byte order and must equal the whole packet
        // length, checksum included.
        Assert.Equal(packet.Length, BitConverter.ToUInt16(packet, 4));
        Assert.Equal((byte)packet.Take(packet.Length - 1).Sum(b => b), packet[^1]);
        // The flags at offset 7 must be exactly Complete, so the whole answer is expected in a
        // single datagram.
        Assert.Equal(PackageFlags.Complete, (PackageFlags)BitConverter.ToUInt16(packet, 7));

        var fields = new List<Field>();
        // Each field is id, type, total length and flags, followed by its data. The length covers
        // the four header bytes, so a 13-byte field at offset 9 puts the next one at 22. An id of
        // 0 ends the walk.
        for (int p = 9; packet[p] != 0; p += packet[p + 2])
        {
            int data = p + 4;
            string name = null;
            if (FieldId.IsCustom(packet[p]))
            {
                name = Encoding.ASCII.GetString(packet, data + 1, packet[data]);
                data += 1 + packet[data];
            }
            // The data slice runs from after the header and any name up to the field's end.
            fields.Add(new Field(packet[p], (FieldType)packet[p + 1], (FieldFlags)packet[p + 3], name, packet[data..(p + packet[p + 2])]));
        }
        return fields;
    }

    static UdpClient Client()
    {
        var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, ClientPort));
        // After five seconds without an answer, Receive throws a SocketException instead of
        // blocking the test.
        client.Client.ReceiveTimeout = 5000;
        return client;
    }

    [Fact]
    public void GetProperties_IsAnsweredWithTheHostsFields()
    {
        var store = new Store();
        using DiscoverableHost host = CreateLoopbackHost(store);
        using UdpClient client = Client();

        // Each test uses its own transaction byte, which Answer checks is echoed back.
        byte[] request = Request(0x11, Message.GetProperties);
        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, HostPort));
        List<Field> fields = Answer(client, 0x11);

        Assert.Equal("vsmPanel", fields.Single(f => f.Id == FieldId.MSHNET_PRODUCTNAME).Text);
        Assert.Equal("Studio 3", fields.Single(f => f.Id == FieldId.MSHNET_LOCATION).Text);
        Assert.Equal("Left desk", fields.Single(f => f.Id == FieldId.MSHNET_COMMENT).Text);
        Assert.Equal(new byte[] { 0x42 }, fields.Single(f => f.Id == FieldId.MSHNET_PRODUCTID).Data);
        Field revision = fields.Single(f => f.Id == FieldId.MSHNET_PRODUCTREVISION);
        // The host reports the software version as a Word with the Hex flag added to ReadOnly.
        Assert.Equal((FieldType.Word, FieldFlags.ReadOnly | FieldFlags.Hex, (ushort)0x0310), (revision.Type, revision.Flags, BitConverter.ToUInt16(revision.Data)));
        Assert.Equal(new byte[] { 127, 0, 0, 1 }, fields.Single(f => f.Id == FieldId.MSHNET_IPADDR).Data);
        // The Byte-typed category fields must be exactly 1, 2 and 3, in that order.
        Assert.Equal(new byte[] { 1, 2, 3 }, fields.Where(f => f.Id == FieldId.MSHNET_CATEGORY && f.Type == FieldType.Byte).Select(f => f.Data[0]));
        Assert.Equal("Panel", fields.Single(f => f.Id == FieldId.MSHNET_CATEGORY && f.Type == FieldType.String).Text);
        Field panelNumber = fields.Single(f => f.Id == PanelNumberId);
        Assert.Equal(("Panel number", (ushort)7), (panelNumber.Name, BitConverter.ToUInt16(panelNumber.Data)));
    }

    [Fact]
    public void GetProperties_CutsALongLocationToFitItsField()
    {
        var store = new Store { Location = new string('L', 300) };
        using DiscoverableHost host = CreateLoopbackHost(store);
        using UdpClient client = Client();

        byte[] request = Request(0x13, Message.GetProperties);
        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, HostPort));
        List<Field> fields = Answer(client, 0x13);

        // The 300-character location comes back cut to 250 characters. The comment after it still
        // parses intact, so the field lengths stay consistent after the cut.
        Assert.Equal(new string('L', 250), fields.Single(f => f.Id == FieldId.MSHNET_LOCATION).Text);
        Assert.Equal("Left desk", fields.Single(f => f.Id == FieldId.MSHNET_COMMENT).Text);
    }

    [Fact]
    public void SetProperties_HandsTheFieldsToTheStoreAndAnswers()
    {
        var store = new Store();
        using DiscoverableHost host = CreateLoopbackHost(store);
        using UdpClient client = Client();

        // { id, type, length, flags, data: length-prefixed string }
        byte[] location = new byte[] { FieldId.Location, (byte)FieldType.String, 4 + 1 + 8, 0, 8 }.Concat(Encoding.ASCII.GetBytes("Studio 4")).ToArray();
        byte[] request = Request(0x12, Message.SetProperties, location);
        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, HostPort));
        // Waiting for the answer means the host has handled the request before Notified is
        // checked; only its framing is checked.
        Answer(client, 0x12);

        FieldInfo field = Assert.Single(store.Notified);
        // The value reaches the store as a plain string, without the length prefix it had on the
        // wire.
        Assert.Equal((FieldId.Location, FieldType.String, (object)"Studio 4"), (field.Id, field.Type, field.Value));
    }
}
