/*
 * Stands in for the kernel when tests drive a Connector. Each callback is queued by name with its
 * arguments, and tests block in WaitFor until the expected call arrives or a timeout passes. The
 * queue is a BlockingCollection, so calls added from any thread can be taken by the waiting test.
 */
using System.Collections.Concurrent;
using vsmPanel.Base;
using vsmPanel.Dom;
using vsmPanel.Remote;
using vsmPanel.Transport;

namespace vsmPanel.Tests.Remote;

/// <summary>
/// The Kernel side of the Connector for tests: one panel (identifier 1, number 7), every operation
/// permitted, and each call recorded by name with its arguments.
/// </summary>
internal sealed class RecordingKernel : IKernel
{
    public const byte PanelId = 1;
    public const int PanelNumber = 7;

    private readonly BlockingCollection<(string Name, object[] Args)> _calls = new();

    /// <summary>
    /// Nothing in this class raises it.
    /// </summary>
    public event EventHandler<OperationPermittedEventArg> OperationPermitted;

    /// <summary>The arguments of the next call of that name, skipping other calls.</summary>
    public object[] WaitFor(string name)
    {
        // Each take waits up to TestServer.Timeout afresh, so the total wait grows with the number
        // of skipped calls. Calls of other names are consumed and lost, so a later WaitFor cannot
        // find them.
        while (_calls.TryTake(out var call, TestServer.Timeout))
        {
            if (call.Name == name)
                return call.Args;
        }
        // Reached when no call of any name arrives within one timeout.
        throw new TimeoutException(name + " was not called");
    }

    /// <summary>
    /// Arguments are boxed into an object array, so tests cast them back, as with (bool) for the
    /// changeover flags.
    /// </summary>
    private void Record(string name, params object[] args) => _calls.Add((name, args));

    /// <summary>
    /// Grants every permission, so no operation is refused in tests.
    /// </summary>
    public bool CheckOperationPermission(PermissonType permission) => true;
    /// <summary>
    /// Reports only this panel, with identifier PanelId and number PanelNumber.
    /// </summary>
    public IEnumerable<PanelIdentifier> GetPanelIdentifiers() => [new PanelIdentifier(PanelId, PanelNumber)];
    public void HandleConnected(bool changeover) => Record(nameof(HandleConnected), changeover);
    public void HandleDisconnected(bool changeover) => Record(nameof(HandleDisconnected), changeover);
    public void HandleConfigurationLoaded() => Record(nameof(HandleConfigurationLoaded));
    public void HandleConfigurationUnloaded() => Record(nameof(HandleConfigurationUnloaded));
    public void HandleDeviceInfoEnquired(int s101Identifier) => Record(nameof(HandleDeviceInfoEnquired), s101Identifier);
    public void DispatchExpress(int s101Identifier, ExpressNode frame) => Record(nameof(DispatchExpress), s101Identifier, frame);
    public void DispatchPanelPicture(int s101Identifier, PanelPicture picture) => Record(nameof(DispatchPanelPicture), s101Identifier, picture);
    public void DispatchConnectionMessage(int s101Identifier, string message) => Record(nameof(DispatchConnectionMessage), s101Identifier, message);
    public void DispatchS101Tunnel(int s101Identifier, byte[] message, int length) => Record(nameof(DispatchS101Tunnel), s101Identifier, message, length);
    public void DispatchEncodingInfo(int s101Identifier, int encodingFlags) => Record(nameof(DispatchEncodingInfo), s101Identifier, encodingFlags);
    public void DispatchResource(int resourceId, byte[] rawData) => Record(nameof(DispatchResource), resourceId, rawData);
    public void NotifyFirmwareBecomingAvailable() => Record(nameof(NotifyFirmwareBecomingAvailable));
    public void HandleFirmwareErase() => Record(nameof(HandleFirmwareErase));
    public void HandleFirmwareUpdating() => Record(nameof(HandleFirmwareUpdating));
    public void KillDstProcessing() => Record(nameof(KillDstProcessing));
}
