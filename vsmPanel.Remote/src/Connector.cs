/*
 * Bridges a MultiServerClient and the kernel. Connect builds a ZoneMap from the visible host
 * names, stops any earlier client and starts a new one. Outgoing writes go to that client and are
 * skipped while it is null. The internal On… callbacks receive traffic from S101_Protocol
 * instances and either answer on the sender's connection or hand decoded data to Kernel. The
 * firmware counters are shared across threads through Interlocked, and the Connected flag tells
 * the reconnect logic whether reconnecting is allowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Lanrotor.Common.Validation;
using vsmPanel.Base;
using vsmPanel.Dom;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;
using vsmPanel.Transport;

namespace vsmPanel.Remote;

public sealed class Connector : ObservableObject
{
    /// <summary>
    /// The ZoneMapReceived event adds and removes handlers through this field, and the private
    /// OnZoneMapReceived raises through it.
    /// </summary>
    public readonly WeakEvent<ZoneMapReceivedArgs> ZoneMapReceivedWeakEvent = new();
    /// <summary>
    /// This stays null until Connect runs. Members that use ?. tolerate that, but
    /// RedundancyStateVisibility, RedundancyStateDetails and OnConnectionError dereference it
    /// directly.
    /// </summary>
    private MultiServerClient _multiServer = null!;
    private RedundancyStates _redundancyState;
    /// <summary>
    /// Both firmware counters are written with Interlocked. They are read with CompareExchange(ref
    /// x, 0, 0), which swaps 0 for 0 and so returns the current value atomically without changing
    /// it.
    /// </summary>
    private int _firmwareBytesRead;
    private uint _firmwareSize;
    private string? _logXmlPath;

    public ushort DeviceClass { get; set; } = 1416;

    public event EventHandler<ZoneMapReceivedArgs> ZoneMapReceived
    {
        add => ZoneMapReceivedWeakEvent.Add(value);
        remove => ZoneMapReceivedWeakEvent.Remove(value);
    }

    private void OnZoneMapReceived(ZoneMapReceivedArgs e) => ZoneMapReceivedWeakEvent.Raise(this, e);


    public Connector(IKernel kernel, ushort? firmwareClass, ushort firmwareVersion, bool logXml)
    {
        Kernel = kernel;
        FirmwareClass = firmwareClass;
        FirmwareVersion = firmwareVersion;
        LogXml = logXml;
    }


    public IKernel Kernel { get; }
    public ushort? FirmwareClass { get; }
    public ushort FirmwareVersion { get; }
    public GuidSession? GuidSession { get; private set; }
    public bool LogXml { get; set; }
    public bool HasConnectionAttemptCompleted { get; private set; }
    /// <summary>
    /// These forwarding properties give false or null before the first Connect.
    /// </summary>
    public bool SingleServerMode => _multiServer is { SingleServerMode: true };
    public bool IsConnected => _multiServer is { HasConnection: true };
    public bool IsIdle => _multiServer is { IsIdle: true };
    public string? ActiveHostName => _multiServer?.ActiveHostName;
    public System.Net.IPAddress? ActiveHostAddress => _multiServer?.ActiveHostAddress;
    public string? ActiveHostResourceFolder => _multiServer?.ActiveHostResourceFolder;

    public bool FirmwareUpdateInProgress { get; internal set; }
    public bool FirmwareUpdateSuccess { get; internal set; }
    public uint FirmwareSize => Interlocked.CompareExchange(ref _firmwareSize, 0, 0);
    public int FirmwareBytesRead => Interlocked.CompareExchange(ref _firmwareBytesRead, 0, 0);
    public bool Connected { get; private set; }

    /// <summary>
    /// Calling this before Connect throws. It reads the client's state, not the RedundancyState
    /// field below.
    /// </summary>
    public bool RedundancyStateVisibility => _multiServer!.RedundancyState is RedundancyStates.RedundantButWarning or RedundancyStates.NotRedundant;

    /// <summary>
    /// SetProperty stores the value and raises a change notification only when the value differs.
    /// </summary>
    public RedundancyStates RedundancyState { get => _redundancyState; set => SetProperty(ref _redundancyState, value); }

    public string RedundancyStateDetails => _multiServer!.RedundancyStateDetails;

    /// <summary>
    /// Only one client runs at a time because the previous one is stopped before being replaced.
    /// Connected is set true so that later reconnects are allowed.
    /// </summary>
    public void Connect(IEnumerable<string> hostNames, GuidSession guidSession, bool singleServerMode)
    {
        hostNames.ArgumentNotNull(nameof(hostNames));
        guidSession.ArgumentNotNull(nameof(guidSession));

        var zoneMap = new ZoneMap(hostNames.Where(hostName => hostName.IsVisible()));

        _multiServer?.Stop();
        _multiServer = new MultiServerClient(this, singleServerMode);
        _multiServer.Start(zoneMap);

        Connected = true;
        HasConnectionAttemptCompleted = true;
        GuidSession = guidSession;

    }

    /// <summary>
    /// TaskScheduler.FromCurrentSynchronizationContext throws when the calling thread has no
    /// synchronization context, so this must be called from such a thread, for example the UI
    /// thread. Connect then runs on that context.
    /// </summary>
    public async Task ConnectAsync(IEnumerable<string> hostNames, GuidSession guidSession, bool singleServerMode)
    {
        await Task.Factory.StartNew(() => Connect(hostNames, guidSession, singleServerMode), CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
        HasConnectionAttemptCompleted = true;
    }

    /// <summary>
    /// Before any connect attempt has completed, a poke is ignored.
    /// </summary>
    public void Poke()
    {
        if (HasConnectionAttemptCompleted)
        {
            _multiServer?.Poke();
        }
    }

    /// <summary>
    /// Connected is cleared first, so the reconnect logic sees the shutdown before the client
    /// stops.
    /// </summary>
    public void Shutdown()
    {
        Connected = false;
        Log.Write("Shutting down all open connections...");
        _multiServer?.Stop();
    }

    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
    public void ForceConnect(ZoneMember host)
    {
        if (_multiServer != null)
        {
            Connected = true;
            _multiServer?.ForceConnect(host);
        }
    }

    /// <summary>
    /// Select is lazy, so each message is rendered with the identifier only when the client
    /// enumerates the sequence.
    /// </summary>
    public void WriteMessage(int s101Identifier, IEnumerable<Message> messages) => _multiServer?.WriteMessage(messages.Select(msg => msg.Render(s101Identifier)));

    public void WriteRemoveMessage(int s101Identifier) => _multiServer?.WriteRemoveMessage(s101Identifier);
    public void WriteResetMessage(int s101Identifier) => _multiServer?.WriteResetMessage(s101Identifier);
    public void WriteUserInfoMessage(int s101Identifier, UserInfoMessage message) => _multiServer?.WriteUserInfoMessage(s101Identifier, message);

    #region Callbacks

    /// <summary>
    /// A timeout takes the same route as any connection error, and clearing Connected first
    /// prevents a reconnect.
    /// </summary>
    internal void Disconnect(S101_Connection sender)
    {
        Connected = false; // So no more reconnecting.
        OnConnectionError(sender, new Exception("Timeout"));
    }

    internal void Reconnect()
    {
        Connected = true; // So we can reconnect
    }

    internal void OnMultiServerClientConnected(bool changeover)
    {
        Kernel.HandleConnected(changeover);
    }

    internal void OnMultiServerClientDisconnected(bool changeover = false)
    {
        Kernel.HandleDisconnected(changeover);
    }

    /// <summary>
    /// The IsShutDown check makes repeated errors on one connection be handled once. The client is
    /// told about the error before the connection is shut down.
    /// </summary>
    internal void OnConnectionError(S101_Connection sender, Exception exception)
    {
        sender.ArgumentNotNull(nameof(sender));
        if (!sender.IsShutDown)
        {
            _multiServer.HandleConnectionError(sender, exception);
            sender.Shutdown();
        }
    }

    /// <summary>
    /// The client merges the received map only in multi-server mode, but subscribers get the event
    /// in both modes.
    /// </summary>
    internal void OnZoneMapReceived(S101_Protocol sender, ZoneMap zoneMap)
    {
        if (_multiServer is { SingleServerMode: false })
        {
            _multiServer.ReadZoneMap(sender.Connection, zoneMap);
        }
        OnZoneMapReceived(new ZoneMapReceivedArgs(zoneMap));
    }

    internal void OnConfigurationUnloaded(S101_Protocol sender)
    {
        Kernel.HandleConfigurationUnloaded();
    }

    internal void OnConfigurationLoaded(S101_Protocol sender)
    {
        Kernel.HandleConfigurationLoaded();
    }

    /// <summary>
    /// Builds a 20-byte reply: the identifier, 0x80, the 16 Guid bytes and the session number low
    /// byte first. For example, session 0x1234 ends the reply with 0x34, 0x12. GuidSession must
    /// already be set by Connect.
    /// </summary>
    internal void OnGuidEnquired(S101_Protocol sender, byte s101Identifier)
    {
        var txMessage = new List<byte>(19) { s101Identifier, 0x80 };
        txMessage.AddRange(GuidSession!.Value.ToByteArray());
        txMessage.Add((byte)GuidSession.SessionNumber);
        txMessage.Add((byte)(GuidSession.SessionNumber >> 8));
        sender.Connection!.WriteMessage(txMessage.ToArray());
    }

    internal void OnDeviceInfoEnquired(S101_Protocol sender, byte s101Identifier)
    {
        if (sender.Connection == null)
        {
            return;
        }

        // An unknown identifier gives the default identifier here; the protocols only ask for known ones.
        var panelId = GetPanelIdentifier(s101Identifier);
        sender.Connection.WriteDeviceInfoMessage(panelId.S101Identifier, panelId.PanelNumber);
    }

    /// <summary>
    /// The reply uses the matched panel's identifier, while the kernel receives the identifier as
    /// it was requested.
    /// </summary>
    internal void OnInformationEnquired(S101_Protocol sender, byte s101Identifier)
    {
        if (sender.Connection == null)
        {
            return;
        }

        var panelId = GetPanelIdentifier(s101Identifier);
        sender.Connection.WriteInformationMessage(panelId.S101Identifier);
        Kernel.HandleDeviceInfoEnquired(s101Identifier);
    }

    internal void OnResetEnquired(S101_Protocol sender, byte s101Identifier)
    {
        if (sender.Connection == null)
        {
            return;
        }

        var panelId = GetPanelIdentifier(s101Identifier);
        sender.Connection.WriteResetMessage(panelId.S101Identifier, panelId.PanelNumber);
    }

    /// <summary>
    /// A picture message needs 261 bytes: a 5-byte header, then 256 picture bytes. The identifier
    /// is little-endian in bytes 3 and 4, so 0x10, 0x02 gives 0x0210.
    /// </summary>
    internal void OnPictureReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage)
    {
        if (rxMessage.Length < 261)
        {
            return;
        }

        ushort pictureIdentifier = (ushort)(rxMessage[3] | (rxMessage[4] << 8));
        byte[] data = rxMessage.Skip(5).Take(256).ToArray();

        var panelPicture = new PanelPicture(pictureIdentifier, PanelPictureFormat.Depth2_64x32, 64, 32, data);
        Kernel.DispatchPanelPicture(s101Identifier, panelPicture);
    }

    /// <summary>
    /// The message needs 13 bytes for two Int32 values at offsets 5 and 9, read in machine byte
    /// order.
    /// </summary>
    internal void OnServerTimeReceived(S101_Protocol sender, byte[] rxMessage)
    {
        if (rxMessage.Length < 13)
        {
            return;
        }

        int filetime_high = BitConverter.ToInt32(rxMessage, 5);
        int filetime_low = BitConverter.ToInt32(rxMessage, 9);

        // The L suffix makes the multiplication run in long, so large values don't overflow int.
        // For example, high = 1 and low = 500 give 10,000,000 + 5,000,000 plus the fixed offset.
        long time_nsec = filetime_high * 10000000L;
        time_nsec += filetime_low * 10000L;
        time_nsec += 116444736000000000L;

        Time.Instance.Sync(time_nsec);
    }

    /// <summary>
    /// The text starts at offset 4 and runs to the first zero byte or to the end. For a 10-byte
    /// message with a zero at index 7, bytes 4 to 6 are decoded; a zero at index 4 gives an empty
    /// string.
    /// </summary>
    internal void OnConnectionMessageReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage)
    {
        if (rxMessage.Length < 4)
        {
            return;
        }

        int end = Array.IndexOf(rxMessage, (byte)0, 4);
        if (end < 0)
        {
            end = rxMessage.Length;
        }

        Kernel.DispatchConnectionMessage(s101Identifier, TransportParameters.DefaultRxEncoding.GetString(rxMessage, 4, end - 4));
    }

    internal void OnAuthorizationLevelReceived(S101_Protocol sender, byte level)
    {
    }

    internal void OnServerTimeoutReceived(S101_Protocol sender, byte[] rxMessage)
    {
        // The server reports that the connection timed out, so it is dropped as on a poll timeout.
        Disconnect(sender.Connection);
    }

    internal void OnRsaChallengeReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage)
    {
        // The client holds no key to answer with; the challenge is only logged.
        Log.Write("RSA challenge for panel {0} from {1} not answered", s101Identifier, sender.Connection?.HostAddress);
    }

    internal void OnAuthenticationReceived(S101_Protocol sender, byte result)
    {
        Log.Write("Authentication result {0} received from {1}", result, sender.Connection?.HostAddress);
    }

    internal void OnNotificationListReceived(S101_Protocol sender, byte[] rxMessage)
    {
        Log.Write("Notification list ({0} bytes) received from {1}", rxMessage.Length, sender.Connection?.HostAddress);
    }

    /// <summary>
    /// When logging is on, the XML is written before the tree is built. LogExpressXml rewinds the
    /// reader so BuildTree starts from the same position.
    /// </summary>
    internal void OnExpressReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage, int length)
    {
        if (length < 3)
        {
            return;
        }

        var reader = new ExpressReader(rxMessage, 3, length - 2);
        if (LogXml == true)
        {
            LogExpressXml(reader);
        }

        var expressNode = ExpressNode.BuildTree(reader);
        Kernel.DispatchExpress(s101Identifier, expressNode);
    }

    /// <summary>
    /// The whole buffer and its length are passed on unchanged; the check only rejects messages
    /// under 3 bytes.
    /// </summary>
    internal void OnS101TunnelReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage, int length)
    {
        if (length < 3)
        {
            return;
        }

        Kernel.DispatchS101Tunnel(s101Identifier, rxMessage, length);
    }

    /// <summary>
    /// The encoding value is byte 3; shorter messages are ignored.
    /// </summary>
    internal void OnSetEncodingReceived(S101_Protocol sender, byte s101Identifier, byte[] rxMessage)
    {
        if (rxMessage.Length >= 4)
        {
            Kernel.DispatchEncodingInfo(s101Identifier, rxMessage[3]);
        }
    }

    internal void OnKillDstProcessingReceived()
    {
        Kernel.KillDstProcessing();
    }


    /// <summary>
    /// This is true when any panel identifier known to the kernel matches.
    /// </summary>
    internal bool HasS101Identifier(byte s101Identifier) => Kernel.GetPanelIdentifiers().Any(id => id.S101Identifier == s101Identifier);

    internal void OnRawDataResourceReceived(S101_Protocol sender, int resourceId, byte[] rawData) => Kernel.DispatchResource(resourceId, rawData);

    #endregion

    #region Privy

    /// <summary>
    /// FirstOrDefault yields a default PanelIdentifier when no panel matches.
    /// </summary>
    private PanelIdentifier GetPanelIdentifier(byte s101Identifier) => Kernel.GetPanelIdentifiers().FirstOrDefault(id => id.S101Identifier == s101Identifier);

    #endregion

    #region vsmPanel Firmware Update

    internal void OnFirmwareUpdating(S101_Protocol sender) => Kernel.HandleFirmwareUpdating();

    internal void OnFirmwareBecomingAvailable(S101_Protocol sender) => Kernel.NotifyFirmwareBecomingAvailable();

    /// <summary>
    /// The folder is read once from the LogXmlFolder registry value and falls back to C:\Temp when
    /// the value is missing or not a string. The result, with the file name appended, is cached for
    /// later calls.
    /// </summary>
    internal string LogXmlPath
    {
        get
        {
            if (_logXmlPath == null)
            {
                _logXmlPath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\VirtualStudioManager\vsmPanel", "LogXmlFolder", null) as string ?? "C:\\Temp";
                _logXmlPath = Path.Combine(_logXmlPath, "vsmPanel.xml");
            }
            return _logXmlPath;
        }
    }

    /// <summary>
    /// The marker is set before conversion and rewound after it, so the caller's reader still
    /// starts at the payload. The file is opened in append mode, and all exceptions are swallowed
    /// so logging never interrupts dispatch.
    /// </summary>
    private void LogExpressXml(ExpressReader reader)
    {
        string path = LogXmlPath;
        try
        {
            reader.SetMarker();
            var xml = ExpressToXmlConverter.Convert(reader);
            reader.RewindToMarker();
            using var logFile = new StreamWriter(path, true);
            logFile.WriteLine($"<!-- Following logged at {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} -->");
            logFile.Write(xml);
        }
        catch (Exception)
        {
        }
    }


    /// <summary>
    /// The count accumulates across calls until the next erase resets it.
    /// </summary>
    internal void OnFirmwareBytesRead(int byteCount)
    {
        Interlocked.Add(ref _firmwareBytesRead, byteCount);
    }

    /// <summary>
    /// An erase starts a new update. The counters are reset before the kernel is notified, so
    /// progress reads 0 bytes of the new size.
    /// </summary>
    internal void OnFirmwareErase(uint newFirmWareSize)
    {
        FirmwareUpdateInProgress = true;
        Interlocked.Exchange(ref _firmwareBytesRead, 0);
        Interlocked.Exchange(ref _firmwareSize, newFirmWareSize);
        Kernel.HandleFirmwareErase();
    }

    /// <summary>
    /// This only clears the in-progress flag and leaves FirmwareUpdateSuccess as it was.
    /// </summary>
    public void OnFirmwareError()
    {
        FirmwareUpdateInProgress = false;
    }

    #endregion

    public sealed class ZoneMapReceivedArgs : EventArgs
    {
        public ZoneMapReceivedArgs(ZoneMap zoneMap) => ZoneMap = zoneMap;

        public ZoneMap ZoneMap { get; }
    }

    public enum RedundancyStates
    {
        Unknown,
        Redundant,
        RedundantButWarning,
        NotRedundant,
        NoConnection,
        Recovering,
    }
}
