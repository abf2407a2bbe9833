/*
 * One Session per client TCP connection: a read thread answers each raw 0xFB poll with 0xFA and
 * feeds every other byte to S101_Framing, whose deframed payloads Handle processes under
 * Server.Sync, while a write thread drains one queue so frames never interleave on the socket.
 * Messages for id 0xFF concern the connection itself (hello, active or backup); the rest are keyed
 * by panel id into Panels, where a reset creates or updates a PanelLink and runs Initialize. The
 * nested Firmware class advances one stage per flash ack and is dropped on an unexpected ack or,
 * outside attention, after ten silent seconds.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using pFLLib;
using vsmPanel.Lib.S101;
using vsmPanel.Lib.Security;

namespace ControlServer;

/// <summary>A panel the client announced on one connection (reset or device message).</summary>
internal sealed class PanelLink
{
    public byte Id;
    public int Number;
    public ushort DeviceClass;
    public ushort FirmwareVersion;
    public string Name;
    public Guid Guid;
    public int SessionNumber;
    public bool GuidAnswered, DeviceInfoAnswered, InformationAnswered;
    public DateTime? EnquiredAt;
}

/// <summary>
/// One client connection: deframes what the client sends, logs and answers it, and sends frames
/// through one queue so that nothing interleaves (a raw resource goes in the same queue item as its
/// header).
/// </summary>
internal sealed class Session
{
    private readonly Socket _socket;
    private readonly S101_Framing _framing = new();
    private readonly BlockingCollection<byte[]> _queue = new();
    private Firmware _firmware;

    public Session(Socket socket)
    {
        _socket = socket;
        Local = (IPEndPoint)socket.LocalEndPoint;
        Remote = (IPEndPoint)socket.RemoteEndPoint;
        _framing.MessageReceived += (_, e) => OnFrame(e.Data.AsSpan(1, e.Length).ToArray());
    }

    public IPEndPoint Local { get; }
    public IPEndPoint Remote { get; }
    public bool IsActive { get; private set; }
    public bool ConfigurationSent { get; private set; }
    public string User { get; set; }
    public Dictionary<byte, PanelLink> Panels { get; } = new();

    public void Start()
    {
        new Thread(WriteLoop) { IsBackground = true }.Start();
        new Thread(ReadLoop) { IsBackground = true }.Start();
    }

    public void Close()
    {
        _queue.CompleteAdding();
        try { _socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
        _socket.Close();
    }

    #region Sending

    public void Send(params byte[] payload)
    {
        var frame = _framing.WriteMessage(payload, payload.Length, out var length);
        Enqueue(frame.AsSpan(0, length).ToArray());
    }

    private void Enqueue(byte[] bytes)
    {
        try { _queue.Add(bytes); } catch (InvalidOperationException) { }
    }

    private static byte[] Join(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    public void SendExpress(byte id, ExpressWriter w) => Send(Join(new byte[] { id, 0x52 }, w.ToArray()));

    public void SendText(byte id, string text) => Send(Join(new byte[] { id, 0x0F, 0x06 }, Encoding.UTF8.GetBytes(text), new byte[] { 0 }));

    public void SendPicture(byte id, int picture, byte[] bits) => Send(Join(new byte[] { id, 0x40, (byte)picture, (byte)(picture >> 8) }, bits));

    public void SendTime(byte id)
    {
        var now = DateTimeOffset.UtcNow;
        Send(Join(new byte[] { id, 0x0F, 0x04, 0x00 }, BitConverter.GetBytes((int)now.ToUnixTimeSeconds()), BitConverter.GetBytes(now.Millisecond)));
    }

    public void SendConfiguration(bool loaded) => Send(0xFF, 0x0F, 0x05, (byte)(loaded ? 1 : 0));

    /// <summary>Header frame and the raw bytes in one queue item (the client diverts the next len socket bytes).</summary>
    public void SendResource(byte id, int resourceId, byte[] data)
    {
        var header = Join(new byte[] { id, 0x54 }, BitConverter.GetBytes(resourceId), BitConverter.GetBytes(data.Length));
        var frame = _framing.WriteMessage(header, header.Length, out var length);
        Enqueue(Join(frame.AsSpan(0, length).ToArray(), data));
        Server.Log($"-> {Remote} resource {resourceId}: {data.Length} bytes");
    }

    private void WriteLoop()
    {
        try
        {
            foreach (var bytes in _queue.GetConsumingEnumerable())
                _socket.Send(bytes);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
        }
    }

    #endregion

    #region Receiving

    private void ReadLoop()
    {
        var buffer = new byte[131072];
        try
        {
            int count;
            while ((count = _socket.Receive(buffer)) > 0)
            {
                for (var i = 0; i < count; i++)
                {
                    // The client's poll is a raw 00 FB outside any frame; a raw ACK keeps it alive.
                    if (buffer[i] == 0xFB)
                        Enqueue(new byte[] { 0xFA });
                    else
                        _framing.ReceiveByte(buffer[i], error => { if (!error.Contains("out of frame")) Server.Log($"<- {Remote} {error}"); });
                }
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
        }
        Server.Log($"{Remote} disconnected from {Local}");
        Server.Remove(this);
        _queue.CompleteAdding();
    }

    private void OnFrame(byte[] p)
    {
        lock (Server.Sync)
        {
            try
            {
                Handle(p);
            }
            catch (Exception e)
            {
                Server.Log($"<- {Remote} {Hex(p)}: {e.GetType().Name}: {e.Message}");
            }
        }
    }

    private void Handle(byte[] p)
    {
        var id = p[0];
        var cmd = p.Length > 1 ? p[1] : -1;
        if (id == 0xFF)
        {
            if (cmd == 0x81 && p[2] == 0x03)
            {
                // A backup connection announces no panels: ask for those the client shows on its
                // other connections, and send the zone map.
                Server.Log($"<- {Remote} hello (FF 81 03)");
                Send(Server.ZoneMap(Local.Address));
                foreach (var other in Server.PanelIdsOf(this).Where(other => !Panels.ContainsKey(other)))
                    Send(other, 0x01, 0x01);
            }
            else if (cmd == 0x8F && p[2] == 0x04)
            {
                var active = p[3] == 1;
                Server.Log($"<- {Remote} connection state: {(active ? "active" : "backup")}");
                var wasActive = IsActive;
                IsActive = active;
                if (active && !wasActive)
                {
                    foreach (var panel in Panels.Values)
                        Initialize(panel);
                }
            }
            else
                Server.Log($"<- {Remote} com message {Hex(p)}");
            return;
        }

        Panels.TryGetValue(id, out var link);
        switch (cmd)
        {
            case 0x80:
                if (link != null)
                {
                    link.Guid = new Guid(p.AsSpan(2, 16));
                    link.SessionNumber = p[18] | p[19] << 8;
                    link.GuidAnswered = true;
                }
                Server.Log($"<- {Remote} [{id}] GUID {new Guid(p.AsSpan(2, 16))}, session {p[18] | p[19] << 8}");
                break;
            case 0x81 when p[2] == 0x04:
                Server.Log($"<- {Remote} [{id}] remove panel");
                Panels.Remove(id);
                break;
            case 0x81:
                var number = p[3] | p[4] << 8;
                var name = Encoding.ASCII.GetString(p, 9, Array.IndexOf(p, (byte)0, 9) - 9);
                Server.Log($"<- {Remote} [{id}] {(p[2] == 0 ? "device info" : "reset")}: panel {number}, class {p[5] | p[6] << 8:X4}, version {p[7] | p[8] << 8:X4}, \"{name}\"");
                link ??= Panels[id] = new PanelLink { Id = id };
                link.Number = number;
                link.DeviceClass = (ushort)(p[5] | p[6] << 8);
                link.FirmwareVersion = (ushort)(p[7] | p[8] << 8);
                link.Name = name;
                if (p[2] == 0)
                    link.DeviceInfoAnswered = true;
                else
                    Initialize(link);
                break;
            case 0x90:
                Server.Log($"<- {Remote} [{id}] information {Hex(p)}");
                if (link != null)
                    link.InformationAnswered = true;
                break;
            case 0x85:
                Server.Log($"<- {Remote} [{id}] flash ack {Hex(p)}");
                if (_firmware != null && link != null)
                    _firmware.OnAck(this, link, p);
                break;
            case 0xC0:
            case 0xC1:
                var code = cmd == 0xC0 ? p[2] : p[2] | p[3] << 8;
                var release = cmd == 0xC0 ? (code & 0x80) != 0 : (code & 0x8000) != 0;
                var index = cmd == 0xC0 ? code & 0x7F : code & 0x7FFF;
                Server.Log($"<- {Remote} [{id}] button {index} {(release ? "release" : "press")}");
                if (link != null)
                {
                    var button = Server.Model.Press(Server.Model.Panel(link.Number), index, !release);
                    if (button is { Kind: "firmware" } && !release)
                        StartFirmware(link);
                }
                break;
            case 0xD1:
                var xml = XElement.Load(new MemoryStream(p, 2, p.Length - 2));
                Server.Log($"<- {Remote} [{id}] {xml.ToString(SaveOptions.DisableFormatting)}");
                if (link != null)
                    Server.Model.HandleXml(this, id, Server.Model.Panel(link.Number), xml);
                break;
            case 0xD3:
                Server.Log($"<- {Remote} [{id}] tunnel {Hex(p)}; echoed");
                Send(Join(new byte[] { id, 0x53 }, p.AsSpan(2).ToArray()));
                break;
            default:
                Server.Log($"<- {Remote} [{id}] unknown {Hex(p)}");
                break;
        }
    }

    #endregion

    /// <summary>
    /// The per-panel handshake: enquiries (their replies are checked two seconds later), encoding,
    /// time, configuration, zone map, pictures, the express snapshot and a greeting. A backup
    /// connection gets only the enquiries and the zone map.
    /// </summary>
    public void Initialize(PanelLink link)
    {
        var id = link.Id;
        Server.Log($"-> {Remote} [{id}] handshake for panel {link.Number} ({(IsActive ? "active" : "backup")})");
        link.EnquiredAt = DateTime.UtcNow;
        link.GuidAnswered = link.DeviceInfoAnswered = link.InformationAnswered = false;
        Send(id, 0x00);
        Send(id, 0x01, 0x01);
        Send(id, 0x10);
        Send(Server.ZoneMap(Local.Address));
        if (!IsActive)
            return;
        Send(id, 0x50, 0x01);
        SendTime(id);
        if (!ConfigurationSent)
        {
            SendConfiguration(true);
            ConfigurationSent = true;
        }
        var state = Server.Model.Panel(link.Number);
        foreach (var picture in state.Buttons.Where(b => b.Picture != 0).Select(b => b.Picture).Distinct())
            SendPicture(id, picture, Server.Model.PictureBits(state, picture));
        var w = new ExpressWriter();
        Server.Model.WriteSnapshot(w, state);
        SendExpress(id, w);
        SendText(id, $"Connected to the ControlServer stand-in as panel {link.Number}{(User != null ? ", user " + User : "")}");
    }

    /// <summary>Called every second: logs missing handshake replies and ends a firmware push the client left silent.</summary>
    public void Tick()
    {
        foreach (var link in Panels.Values.Where(l => l.EnquiredAt < DateTime.UtcNow.AddSeconds(-2)))
        {
            var missing = new[] { (link.GuidAnswered, "GUID (80)"), (link.DeviceInfoAnswered, "device info (81 00)"), (link.InformationAnswered, "information (90)") }
                .Where(x => !x.Item1).Select(x => x.Item2).ToArray();
            if (missing.Length > 0)
                Server.Log($"{Remote} [{link.Id}] no reply after 2 s: {string.Join(", ", missing)}");
            link.EnquiredAt = DateTime.MaxValue;
        }
        // At attention the client waits for the operator to confirm and authenticate: no time-out there.
        if (_firmware != null && _firmware.Stage != "attention" && _firmware.LastActivity < DateTime.UtcNow.AddSeconds(-10))
        {
            Server.Log($"{Remote} firmware push aborted: no reply for 10 s (stage {_firmware.Stage})");
            _firmware = null;
        }
    }

    public void StartFirmware(PanelLink link)
    {
        _firmware = new Firmware { Id = link.Id, Stage = "request", LastActivity = DateTime.UtcNow };
        Server.Log($"-> {Remote} [{link.Id}] flash request (05 00)");
        Send(link.Id, 0x05, 0x00);
    }

    public void EndFirmware() => _firmware = null;

    public static string Hex(byte[] p) => p.Length <= 48 ? Convert.ToHexString(p) : Convert.ToHexString(p, 0, 48) + $"... ({p.Length} bytes)";

    /// <summary>
    /// The firmware push (client: S101_FirmwareDownload): request, attention with a pFL package
    /// built by pFLLib, erase, blocks of the size the client asks for with its running CRC32
    /// compared, done and reset.
    /// </summary>
    private sealed class Firmware
    {
        public byte Id;
        public string Stage;
        public DateTime LastActivity;
        private byte[] _data;
        private int _offset;
        private int _block = 8192;
        private uint _runningCrc = 0xFFFFFFFF;

        public void OnAck(Session s, PanelLink link, byte[] p)
        {
            LastActivity = DateTime.UtcNow;
            switch (p[2], Stage)
            {
                case (0x00, "request"):
                    var classId = (ushort)(p[3] | p[4] << 8);
                    var version = link.FirmwareVersion == 0xFFFF ? (ushort)0xFFFF : (ushort)(link.FirmwareVersion + 1);
                    _data = BuildPackage(link, classId, version);
                    var crc = 0xFFFFFFFF;
                    foreach (var b in _data)
                        crc = Crc.CrcCCITT32(crc, b);
                    Server.Log($"-> {s.Remote} [{Id}] flash attention: class {classId:X4}, version {version:X4}, {_data.Length} bytes, CRC {crc:X8}");
                    s.Send(Join(new byte[] { Id, 0x05, 0x01 }, BitConverter.GetBytes(version), BitConverter.GetBytes(classId), new byte[2],
                        BitConverter.GetBytes(_data.Length), new byte[4], BitConverter.GetBytes(crc)));
                    Stage = "attention";
                    break;
                case (0x01, "attention"):
                    if (p.Length >= 5)
                        _block = p[3] | p[4] << 8;
                    Server.Log($"-> {s.Remote} [{Id}] flash erase (block size {_block})");
                    s.Send(Id, 0x05, 0x02);
                    Stage = "erase";
                    break;
                case (0x02, "erase"):
                    Stage = "write";
                    SendBlock(s);
                    break;
                case (0x05, "write"):
                    var acknowledged = BitConverter.ToUInt32(p, 3);
                    if (acknowledged != _runningCrc)
                        Server.Log($"   CRC mismatch after {_offset} bytes: client {acknowledged:X8}, server {_runningCrc:X8}");
                    if (_offset < _data.Length)
                        SendBlock(s);
                    else
                    {
                        Server.Log($"-> {s.Remote} [{Id}] flash done (05 0A)");
                        s.Send(Id, 0x05, 0x0A);
                        Stage = "done";
                    }
                    break;
                case (0x0A, "done"):
                    Server.Log($"-> {s.Remote} [{Id}] flash reset (05 0B); firmware push complete");
                    s.Send(Id, 0x05, 0x0B);
                    s.EndFirmware();
                    break;
                default:
                    Server.Log($"   unexpected flash ack in stage {Stage}; firmware push aborted");
                    s.EndFirmware();
                    break;
            }
        }

        private void SendBlock(Session s)
        {
            var count = Math.Min(_block, _data.Length - _offset);
            var chunk = _data.AsSpan(_offset, count).ToArray();
            foreach (var b in chunk)
                _runningCrc = Crc.CrcCCITT32(_runningCrc, b);
            s.Send(Join(new byte[] { Id, 0x05, 0x05 }, BitConverter.GetBytes(_offset), chunk));
            Server.Log($"-> {s.Remote} [{Id}] flash write at {_offset}: {count} bytes");
            _offset += count;
        }

        /// <summary>
        /// The package: first the updater as a Framework entry (the client's InstallUpdate copies the
        /// first entry to vsmPanel.Update.exe and starts it), then the update's content.
        /// </summary>
        private static byte[] BuildPackage(PanelLink link, ushort classId, ushort version)
        {
            var folder = Path.Combine(Path.GetTempPath(), $"ControlServer-update-{link.Number}");
            Directory.CreateDirectory(folder);
            var updater = Path.Combine(folder, "vsmPanel.Update.exe");
            var content = Path.Combine(folder, "update.txt");
            File.WriteAllBytes(updater, Updater());
            File.WriteAllText(content, $"vsmPanel update {version:X4} for panel {link.Number} ({link.Name}), made {DateTime.Now:O}\n");
            try
            {
                var fileVersion = new Version(version >> 8, version & 0xFF);
                var package = new PflPackage("vsmPanel", classId, version,
                    new[] { new FileEntry(updater, null, FileEntryType.Framework, fileVersion), new FileEntry(content, null, FileEntryType.Content, fileVersion) });
                using var stream = new MemoryStream();
                PflWriter.Write(package, stream);
                return stream.ToArray();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The stand-in updater: the smallest Windows program (32-bit PE, GUI subsystem, loaded at
        /// 0x400000) whose code is ExitProcess(0) from kernel32.dll. It installs nothing, so the
        /// client quits at the end of its countdown and is not updated.
        /// </summary>
        private static byte[] Updater()
        {
            const uint imageBase = 0x400000, text = 0x1000, imports = 0x1010, lookup = 0x1040, address = 0x1048, hintName = 0x1050, dll = 0x1060;
            var image = new byte[0x400];
            var w = new BinaryWriter(new MemoryStream(image));
            w.Write((ushort)0x5A4D); // MZ
            w.Seek(0x3C, SeekOrigin.Begin);
            w.Write(0x40); // e_lfanew
            w.Write(0x00004550); // PE\0\0
            // COFF header: i386, one section, optional header size, executable 32-bit image without relocations.
            w.Write((ushort)0x14C); w.Write((ushort)1); w.Write(0); w.Write(0); w.Write(0); w.Write((ushort)0xE0); w.Write((ushort)0x0103);
            // Optional header (PE32): code size, entry point, bases, alignments, versions 6.0, sizes, GUI subsystem, NX and no SEH.
            w.Write((ushort)0x10B); w.Write((ushort)0); w.Write(0x200); w.Write(0); w.Write(0);
            w.Write(text); w.Write(text); w.Write(text); w.Write(imageBase); w.Write(0x1000); w.Write(0x200);
            w.Write((ushort)6); w.Write((ushort)0); w.Write(0); w.Write((ushort)6); w.Write((ushort)0); w.Write(0);
            w.Write(0x2000); w.Write(0x200); w.Write(0); w.Write((ushort)2); w.Write((ushort)0x0500);
            w.Write(0x100000); w.Write(0x1000); w.Write(0x100000); w.Write(0x1000); w.Write(0); w.Write(16);
            for (var i = 0; i < 16; i++)
            {
                // Data directories: 1 the import table, 12 the import address table.
                w.Write(i == 1 ? imports : i == 12 ? address : 0);
                w.Write(i == 1 ? 40 : i == 12 ? 8 : 0);
            }
            // One section, .text, readable, writable (the loader fills its address table) and executable.
            w.Write(".text\0\0\0"u8.ToArray()); w.Write(0x200); w.Write(text); w.Write(0x200); w.Write(0x200); w.Write(0); w.Write(0); w.Write(0); w.Write(0xE0000020);
            // Code: push 0; call [ExitProcess]; int3.
            w.Seek(0x200, SeekOrigin.Begin);
            w.Write(new byte[] { 0x6A, 0x00, 0xFF, 0x15 }); w.Write(imageBase + address); w.Write((byte)0xCC);
            // Import descriptor for kernel32.dll (and the null one after it), lookup and address tables, hint/name, DLL name.
            w.Seek((int)(0x200 + imports - text), SeekOrigin.Begin);
            w.Write(lookup); w.Write(0); w.Write(0); w.Write(dll); w.Write(address);
            w.Seek((int)(0x200 + lookup - text), SeekOrigin.Begin);
            w.Write(hintName); w.Write(0); w.Write(hintName); w.Write(0);
            w.Write((ushort)0); w.Write("ExitProcess\0"u8.ToArray());
            w.Seek((int)(0x200 + dll - text), SeekOrigin.Begin);
            w.Write("kernel32.dll\0"u8.ToArray());
            return image;
        }
    }
}
