using System.Net;
using System.Text;
using vsmPanel.Remote;
using vsmPanel.Remote.Messages;
using vsmPanel.Tests.Dom;
using vsmPanel.Transport;
using Xunit;

namespace vsmPanel.Tests.Remote;

/// <summary>All tests that listen on the client's fixed port run one after another.</summary>
[CollectionDefinition(nameof(ServerPort), DisableParallelization = true)]
public sealed class ServerPort;

[Collection(nameof(ServerPort))]
public sealed class ConnectorTests : IDisposable
{
    private const ushort FirmwareVersion = 0x0102;
    private static readonly Guid DeviceGuid = new("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0");

    private readonly TestServer _server = new();
    private readonly RecordingKernel _kernel = new();
    private readonly Connector _connector;
    private int _zoneMaps;

    public ConnectorTests() => _connector = new Connector(_kernel, null, FirmwareVersion, false);

    public void Dispose()
    {
        _connector.Shutdown();
        _server.Dispose();
    }

    private static byte[] Bytes(params byte[] bytes) => bytes;

    /// <summary>Subscribers are held weakly, so the handler is a method of the test itself.</summary>
    private void CountZoneMap(object sender, Connector.ZoneMapReceivedArgs e) => Interlocked.Increment(ref _zoneMaps);

    /// <summary>Panel number 7 and device class 1416, low byte first, version, device name.</summary>
    private static byte[] DeviceMessage(byte kind) =>
        [RecordingKernel.PanelId, 0x81, kind, 7, 0, 0x88, 0x05, 0x02, 0x01, .. Encoding.ASCII.GetBytes("vsmPanel"), 0];

    /// <summary>Connects and reads what the client sends of itself: active state, a reset per panel, hello.</summary>
    private void Connect(bool singleServerMode)
    {
        _connector.Connect(["127.0.0.1"], new GuidSession(DeviceGuid, 5), singleServerMode);
        _server.Accept();

        Assert.Equal(Bytes(0xFF, 0x8F, 0x04, 0x01), _server.Next());
        Assert.Equal(DeviceMessage(0x01), _server.Next());
        Assert.Equal(Bytes(0xFF, 0x81, 0x03), _server.Next());
        Assert.False((bool)_kernel.WaitFor(nameof(IKernel.HandleConnected))[0]);
    }

    [Fact]
    public void ClientAnswersEnquiriesAndDispatchesExpress()
    {
        Connect(singleServerMode: true);

        // Messages for a panel the Kernel does not hold go unanswered.
        _server.Send(2, 0x00);
        _server.Send(RecordingKernel.PanelId, 0x00);
        byte[] guidReply = [RecordingKernel.PanelId, 0x80, .. DeviceGuid.ToByteArray(), 5, 0];
        Assert.Equal(guidReply, _server.Next());

        _server.Send(RecordingKernel.PanelId, 0x01, 0x01);
        Assert.Equal(DeviceMessage(0x00), _server.Next());
        Assert.Equal(Bytes(0xFF, 0x8F, 0x04, 0x01), _server.Next());

        var express = Express.Container(EExpress.eeExpress_Panel, 0x100,
            Express.Str(EExpress.eeExpress_Label, "Studio"),
            Express.Int(EExpress.eeExpress_Number, 7));
        _server.Send([RecordingKernel.PanelId, 0x52, .. express]);

        var args = _kernel.WaitFor(nameof(IKernel.DispatchExpress));
        Assert.Equal((int)RecordingKernel.PanelId, args[0]);
        var panel = Assert.Single((ExpressNode)args[1]);
        Assert.Equal(0x100UL, panel.Rsn);
        Assert.Equal("Studio", panel[EExpress.eeExpress_Label].GetValue<string>());
        Assert.Equal(7, panel[EExpress.eeExpress_Number].GetValue<int>());
    }

    [Fact]
    public void PanelButtonMessageGoesOutFramedAndEscaped()
    {
        Connect(singleServerMode: true);

        // Index 0xFA takes the two-byte form, and its low byte must be escaped on the wire.
        _connector.WriteMessage(RecordingKernel.PanelId, [new PanelButtonMessage(RemoteMessageHint.Press) { ButtonIndex = 0xFA }]);

        // The server's deframer passes only frames whose CRC checks.
        var payload = Bytes(RecordingKernel.PanelId, 0xC1, 0xFA, 0x00);
        Assert.Equal(payload, _server.Next());
        var frame = TestServer.Frame(payload);
        Assert.Equal(Bytes(0xFD, 0xDA), frame[3..5]);
        Assert.True(_server.Raw.AsSpan().IndexOf(frame) >= 0);
    }

    [Fact]
    public void RawResourceReachesTheKernelWhole()
    {
        Connect(singleServerMode: true);

        // The data holds frame bytes, which must not be deframed while the download runs.
        var data = Bytes(0x89, 0x50, 0xFE, 0xFF, 0xFD, 0x00, 0x0A);
        _server.SendRaw([.. TestServer.Frame([RecordingKernel.PanelId, 0x54, 42, 0, 0, 0, (byte)data.Length, 0, 0, 0]), .. data]);

        var args = _kernel.WaitFor(nameof(IKernel.DispatchResource));
        Assert.Equal(42, args[0]);
        Assert.Equal(data, args[1]);

        // Framing resumes after the download.
        _server.Send(RecordingKernel.PanelId, 0x00);
        Assert.Equal(0x80, _server.NextStartingWith(RecordingKernel.PanelId, 0x80)[1]);
    }

    /// <summary>
    /// A zone map entry is an IPv4 address and a flag byte (bit 0 online, bit 1 primary, bit 7 new
    /// host). A map listing the sender as offline takes its connection down; a map that does not
    /// list the sender is refused and changes nothing.
    /// </summary>
    [Fact]
    public void ZoneMapIsAcceptedOnlyWhenItListsTheSender()
    {
        Connect(singleServerMode: false);
        _connector.ZoneMapReceived += CountZoneMap;

        // The refused map lists only the broadcast address, which names no host, as offline.
        _server.Send([0xFF, 0x0F, 0x02, 1, 1, .. IPAddress.None.GetAddressBytes(), 0x82]);
        _server.Send(RecordingKernel.PanelId, 0x00);
        _server.NextStartingWith(RecordingKernel.PanelId, 0x80);
        Assert.Equal(1, _zoneMaps);
        _connector.Poke();
        Assert.Equal("(1/1)", _connector.RedundancyStateDetails);

        _server.Send([0xFF, 0x0F, 0x02, 2, 1, .. IPAddress.Loopback.GetAddressBytes(), 0x82]);
        Assert.False((bool)_kernel.WaitFor(nameof(IKernel.HandleDisconnected))[0]);
    }
}
