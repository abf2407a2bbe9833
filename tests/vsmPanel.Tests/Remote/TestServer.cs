using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace vsmPanel.Tests.Remote;

/// <summary>
/// A control server on a loopback address (127.0.0.1 unless given) at the client's fixed port 8000, with its own S101 codec: frames
/// are BOF 0xFE, payload and CRC with bytes from 0xF8 up escaped as 0xFD, b ^ 0x20, then EOF 0xFF;
/// the CRC is the complemented X.25 FCS-16 of the payload, low byte first.
/// </summary>
internal sealed class TestServer : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    private readonly TcpListener _listener;
    private readonly BlockingCollection<byte[]> _frames = new();
    private readonly List<byte> _raw = [];
    private Socket _socket;

    public TestServer() : this(IPAddress.Loopback) { }

    public TestServer(IPAddress address)
    {
        _listener = new TcpListener(address, 8000);
        _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        _listener.Start();
    }

    /// <summary>Every byte the client sent, as it came over the wire.</summary>
    public byte[] Raw
    {
        get { lock (_raw) return [.. _raw]; }
    }

    public void Accept()
    {
        var accept = _listener.AcceptSocketAsync();
        if (!accept.Wait(Timeout))
            throw new TimeoutException("the client did not connect");
        _socket = accept.Result;
        new Thread(ReadLoop) { IsBackground = true }.Start();
    }

    /// <summary>Closes the client's connection from the server side.</summary>
    public void Drop() => _socket.Close();

    /// <summary>The payload of the next frame with a valid CRC.</summary>
    public byte[] Next()
    {
        if (!_frames.TryTake(out var payload, Timeout))
            throw new TimeoutException("no frame from the client");
        return payload;
    }

    /// <summary>Skips frames until one starts with the given bytes.</summary>
    public byte[] NextStartingWith(params byte[] start)
    {
        while (true)
        {
            var payload = Next();
            if (payload.AsSpan().StartsWith(start))
                return payload;
        }
    }

    public void Send(params byte[] payload) => SendRaw(Frame(payload));

    public void SendRaw(byte[] bytes) => _socket.Send(bytes);

    public static ushort Fcs(IEnumerable<byte> bytes)
    {
        ushort crc = 0xFFFF;
        foreach (var b in bytes)
        {
            crc ^= b;
            for (var bit = 0; bit < 8; bit++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
        }
        return crc;
    }

    public static byte[] Frame(byte[] payload)
    {
        var crc = (ushort)~Fcs(payload);
        var frame = new List<byte> { 0xFE };
        foreach (var b in payload.Append((byte)crc).Append((byte)(crc >> 8)))
        {
            if (b >= 0xF8)
                frame.AddRange([0xFD, (byte)(b ^ 0x20)]);
            else
                frame.Add(b);
        }
        frame.Add(0xFF);
        return [.. frame];
    }

    private void ReadLoop()
    {
        var buffer = new byte[4096];
        List<byte> frame = null;
        var escape = false;
        try
        {
            int count;
            while ((count = _socket.Receive(buffer)) > 0)
            {
                lock (_raw) _raw.AddRange(buffer.Take(count));
                foreach (var b in buffer.Take(count))
                {
                    if (b == 0xFE)
                    {
                        frame = [];
                    }
                    else if (frame == null)
                    {
                        // out of frame, e.g. the client's poll
                    }
                    else if (b == 0xFF)
                    {
                        // A frame is valid when the FCS over payload and CRC gives the residue 0xF0B8.
                        if (frame.Count >= 3 && Fcs(frame) == 0xF0B8)
                            _frames.Add(frame.Take(frame.Count - 2).ToArray());
                        frame = null;
                    }
                    else if (b == 0xFD)
                    {
                        escape = true;
                    }
                    else
                    {
                        frame.Add(escape ? (byte)(b ^ 0x20) : b);
                        escape = false;
                    }
                }
            }
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    public void Dispose()
    {
        _socket?.Close();
        _listener.Stop();
    }
}
