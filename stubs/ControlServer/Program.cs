// STAND-IN, not the product: this console program stands in for the control server that the vsmPanel
// client connects to (the server commands broadcast equipment and is not rebuilt here). It listens on
// 127.0.0.1 at the client's fixed port 8000, speaks the client's S101 framing and messages, answers the
// handshake, sends a panel definition built from panel.xml, reacts to what the client sends by
// computing replies from its small state model, and logs every message it receives.
//
// Start:   dotnet run --project stubs/ControlServer [-- --listen 127.0.0.2 --listen 127.0.0.3] [--log file]
// Client:  vsmPanel -host=127.0.0.1 (with Host2..Host6 empty in the settings file)
// Console: load | unload | reload | fw | alarm | drop <ip> | quit

using System.Net;
using System.Net.Sockets;
using System.Text;
using ControlServer;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

var addresses = new List<IPAddress>();
string logPath = null;
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--listen" && i + 1 < args.Length)
        addresses.Add(IPAddress.Parse(args[++i]));
    else if (args[i] == "--log" && i + 1 < args.Length)
        logPath = args[++i];
    else
    {
        Console.Error.WriteLine("usage: ControlServer [--listen <ip>]... [--log <file>]");
        return 2;
    }
}
if (addresses.Count == 0)
    addresses.Add(IPAddress.Loopback);

Server.Start(Path.Combine(AppContext.BaseDirectory, "panel.xml"), addresses, logPath);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (words[0] == "quit")
        return 0;
    lock (Server.Sync)
        Server.Command(words);
}
// No console input (run in the background): serve until the process is ended.
Thread.Sleep(Timeout.Infinite);
return 0;

namespace ControlServer
{
    /// <summary>Listeners, the connections and what goes to all of them.</summary>
    internal static class Server
    {
        public const int Port = 8000;
        public static readonly object Sync = new();
        private static readonly List<Session> Sessions = new();
        private static readonly List<IPAddress> Listeners = new();
        private static TextWriter _log;
        private static Timer _timer, _meterTimer;
        private static int _ticks;

        public static Model Model { get; private set; }

        public static void Start(string panelPath, List<IPAddress> addresses, string logPath)
        {
            Model = new Model(panelPath);
            if (logPath != null)
                _log = TextWriter.Synchronized(new StreamWriter(logPath, true) { AutoFlush = true });
            foreach (var address in addresses)
            {
                var listener = new TcpListener(address, Port);
                listener.Start();
                Listeners.Add(address);
                Log($"ControlServer stand-in listening on {address}:{Port}");
                new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            }
            _timer = new Timer(_ => { lock (Sync) Tick(); }, null, 1000, 1000);
            // The peak meter levels, ten times a second (not logged).
            _meterTimer = new Timer(_ => { lock (Sync) ToAll(Model.MeterStream()); }, null, 100, 100);
        }

        public static void Log(string text)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {text}";
            Console.WriteLine(line);
            _log?.WriteLine(line);
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                var socket = listener.AcceptSocket();
                socket.NoDelay = true;
                var session = new Session(socket);
                Log($"{session.Remote} connected to {session.Local}");
                lock (Sync)
                    Sessions.Add(session);
                session.Start();
            }
        }

        public static void Remove(Session session)
        {
            lock (Sync)
                Sessions.Remove(session);
        }

        /// <summary>Panel identifiers the same client address uses on its other connections.</summary>
        public static IEnumerable<byte> PanelIdsOf(Session session) =>
            Sessions.Where(s => s != session && s.Remote.Address.Equals(session.Remote.Address)).SelectMany(s => s.Panels.Keys).Distinct().ToArray();

        /// <summary>FF 0F 02 ver n {a b c d flags}: every listener, new host (bit 7), the first primary (bit 1), online (bit 0).</summary>
        public static byte[] ZoneMap(IPAddress receiver)
        {
            var map = new List<byte> { 0xFF, 0x0F, 0x02, 0x01, (byte)Listeners.Count };
            for (var i = 0; i < Listeners.Count; i++)
            {
                map.AddRange(Listeners[i].GetAddressBytes());
                map.Add((byte)(0x80 | (i == 0 ? 0x02 : 0) | 0x01));
            }
            if (!Listeners.Contains(receiver))
                Log($"zone map does not list {receiver}");
            return map.ToArray();
        }

        private static IEnumerable<Session> Active => Sessions.Where(s => s.IsActive && s.Panels.Count > 0).ToArray();

        /// <summary>Express for one panel number, to every active connection showing it.</summary>
        public static void ToPanel(int panelNumber, ExpressWriter w)
        {
            foreach (var session in Active)
                foreach (var link in session.Panels.Values.Where(l => l.Number == panelNumber))
                    session.SendExpress(link.Id, w);
        }

        /// <summary>Express shared by all panels (signals, reports), once per active connection.</summary>
        public static void ToAll(ExpressWriter w)
        {
            foreach (var session in Active)
                session.SendExpress(session.Panels.Keys.First(), w);
        }

        /// <summary>Express for every panel of every active connection (a panel's own data, such as visual links).</summary>
        public static void ToEveryPanel(ExpressWriter w)
        {
            foreach (var session in Active)
                foreach (var id in session.Panels.Keys)
                    session.SendExpress(id, w);
        }

        public static void TextTo(int panelNumber, string text)
        {
            foreach (var session in Active)
                foreach (var link in session.Panels.Values.Where(l => l.Number == panelNumber))
                    session.SendText(link.Id, text);
        }

        public static void PictureTo(int panelNumber, int picture, byte[] bits)
        {
            foreach (var session in Active)
                foreach (var link in session.Panels.Values.Where(l => l.Number == panelNumber))
                    session.SendPicture(link.Id, picture, bits);
        }

        private static void Tick()
        {
            var sendTime = ++_ticks % 60 == 0;
            foreach (var session in Sessions.ToArray())
            {
                session.Tick();
                if (sendTime && session.IsActive)
                    foreach (var id in session.Panels.Keys)
                        session.SendTime(id);
            }
        }

        public static void Command(string[] words)
        {
            switch (words[0])
            {
                case "load":
                case "unload":
                    foreach (var session in Active)
                    {
                        session.SendConfiguration(words[0] == "load");
                        // The client empties its panels on unload and asks for nothing on load.
                        if (words[0] == "load")
                            foreach (var link in session.Panels.Values)
                                session.Initialize(link);
                    }
                    Log($"configuration {words[0]}ed sent");
                    break;
                case "reload":
                    Model.Reload();
                    Log($"configuration reloaded ({Model.Reloads})");
                    foreach (var session in Active)
                    {
                        session.SendConfiguration(false);
                        session.SendConfiguration(true);
                        foreach (var link in session.Panels.Values)
                            session.Initialize(link);
                    }
                    break;
                case "fw":
                    foreach (var session in Active)
                        session.StartFirmware(session.Panels.Values.First());
                    break;
                case "alarm":
                    var first = Active.FirstOrDefault();
                    var state = first == null ? null : Model.Panel(first.Panels.Values.First().Number);
                    var alarmButton = state?.Buttons.FirstOrDefault(b => b.Kind == "alarm");
                    if (alarmButton != null)
                        Model.Press(state, alarmButton.Index, true);
                    else
                        Log("no active panel with an alarm button");
                    break;
                case "drop" when words.Length > 1 && IPAddress.TryParse(words[1], out var address):
                    foreach (var session in Sessions.Where(s => s.Local.Address.Equals(address)).ToArray())
                    {
                        Log($"dropping {session.Remote} on {address}");
                        session.Close();
                    }
                    break;
                default:
                    Log("commands: load | unload | reload | fw | alarm | drop <ip> | quit");
                    break;
            }
        }
    }
}
