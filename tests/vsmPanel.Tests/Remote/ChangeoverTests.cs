/*
 * Runs a connector against two loopback servers and checks that losing the primary's connection
 * moves the session to the secondary. The kernel is told of this as a changeover.
 */
using System.Net;
using vsmPanel.Remote;
using Xunit;

namespace vsmPanel.Tests.Remote;

[Collection(nameof(ServerPort))]
public sealed class ChangeoverTests : IDisposable
{
    private readonly TestServer _primary = new(IPAddress.Loopback);
    private readonly TestServer _secondary = new(IPAddress.Parse("127.0.0.2"));
    private readonly RecordingKernel _kernel = new();
    private readonly Connector _connector;

    public ChangeoverTests() => _connector = new Connector(_kernel, null, 0x0102, false);

    public void Dispose()
    {
        _connector.Shutdown();
        _primary.Dispose();
        _secondary.Dispose();
    }

    [Fact]
    public void LosingTheActiveConnectionPromotesTheBackup()
    {
        _connector.Connect(["127.0.0.1", "127.0.0.2"], new GuidSession(Guid.NewGuid(), 1), singleServerMode: false);
        _primary.Accept();
        Assert.Equal(new byte[] { 0xFF, 0x8F, 0x04, 0x01 }, _primary.Next());
        // The first connection is not a changeover, so HandleConnected gets false.
        Assert.False((bool)_kernel.WaitFor(nameof(IKernel.HandleConnected))[0]);

        // The first poke searches primaries only, the second any host: the backup connects.
        _connector.Poke();
        _connector.Poke();
        _secondary.Accept();
        Assert.Equal(new byte[] { 0xFF, 0x81, 0x03 }, _secondary.Next());

        _primary.Drop();

        // Both kernel calls get true, and the secondary then receives the same message the primary
        // got when it connected.
        Assert.True((bool)_kernel.WaitFor(nameof(IKernel.HandleDisconnected))[0]);
        Assert.True((bool)_kernel.WaitFor(nameof(IKernel.HandleConnected))[0]);
        Assert.Equal(new byte[] { 0xFF, 0x8F, 0x04, 0x01 }, _secondary.Next());
    }
}
