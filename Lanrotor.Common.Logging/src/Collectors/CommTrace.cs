/*
 * Sends log text to a local named pipe called CommTrace, putting a short header before each
 * message that encodes a background color and a foreground color. The pipe connection is static,
 * so every instance and the static Trace and Debug helpers share it. TryGetPipe opens it lazily
 * under s_sync, at most once per five-second window. Write pushes the bytes asynchronously and
 * drops the pipe through DisposePipe on failure, so a later call reconnects. Each instance maps a
 * severity to a color pair, stored in the base property store as a "Foreground;Background" string
 * that OnCustomPropertyChanged parses back into _severityToColorMap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Logging.Collectors
{
    public sealed class CommTrace : Collector
    {
        /// <summary>
        /// Guards connection and teardown of the shared pipe; the fast path in TryGetPipe reads
        /// s_pipe without taking this lock.
        /// </summary>
        private static readonly object s_sync = new object();
        /// <summary>
        /// Translates a color property back to the severity whose colors it sets; Property.Unknown
        /// has no entry, so a lookup with it throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Property, Severity> s_propertyToSeverity = new Dictionary<Property, Severity>
        {
            { Property.DebugMessageColor, Severity.Debug },
            { Property.NoticeMessageColor, Severity.Notice },
            { Property.InformationalMessageColor, Severity.Informational},
            { Property.WarningMessageColor, Severity.Warning },
            { Property.ErrorMessageColor, Severity.Error }
        };

        /// <summary>
        /// Per-instance colors read by WriteToTarget; the initial pairs match the defaults
        /// registered in the constructor, and OnCustomPropertyChanged overwrites an entry when its
        /// property changes.
        /// </summary>
        private readonly Dictionary<Severity, Tuple<Foreground, Background>> _severityToColorMap =
            new Dictionary<Severity, Tuple<Foreground, Background>>
            {
                { Severity.Debug, Tuple.Create(Foreground.Gray, Background.Black) },
                { Severity.Informational, Tuple.Create(Foreground.Gray, Background.Black) },
                { Severity.Notice, Tuple.Create(Foreground.Gray, Background.Black) },
                { Severity.Warning, Tuple.Create(Foreground.Yellow, Background.Black) },
                { Severity.Error, Tuple.Create(Foreground.Red, Background.Black)}
            };
        /// <summary>
        /// Shared connection, null while disconnected; only TryGetPipe sets it and DisposePipe
        /// clears it.
        /// </summary>
        private static NamedPipeClientStream s_pipe;
        /// <summary>
        /// Time of the last connect attempt or pipe teardown, checked against a five-second span to
        /// limit how often a connection is tried.
        /// </summary>
        private static DateTime s_lastConnectAttempt;

        public enum Property
        {
            Unknown,
            DebugMessageColor,
            NoticeMessageColor,
            InformationalMessageColor,
            WarningMessageColor,
            ErrorMessageColor
        }

        /// <summary>
        /// Each value is sent as one letter, the value added to 'A', so Red (0x0) becomes 'A' and
        /// Gray (0xE) becomes 'O'.
        /// </summary>
        public enum Foreground : byte
        {
            Red = 0x0,
            Green = 0x1,
            Yellow = 0x2,
            Blue = 0x3,
            Magenta = 0x4,
            Cyan = 0x5,
            FullContrast = 0x6,

            DarkRed = 0x8,
            DarkGreen = 0x9,
            DarkYellow = 0xA,
            DarkBlue = 0xB,
            DarkMagenta = 0xC,
            DarkCyan = 0xD,
            Gray = 0xE,
            DarkGray = 0xF
        }

        /// <summary>
        /// Encoded the same way as Foreground, so Black (0xF) becomes 'A' + 15 = 'P'.
        /// </summary>
        public enum Background : byte
        {
            DarkRed = 0x0,
            DarkGreen = 0x1,
            DarkYellow = 0x2,
            DarkBlue = 0x3,
            DarkMagenta = 0x4,
            DarkCyan = 0x5,
            Gray = 0x6,
            DarkGray = 0x7,

            Red = 0x8,
            Green = 0x9,
            Yellow = 0xA,
            Blue = 0xB,
            Magenta = 0xC,
            Cyan = 0xD,
            White = 0xE,
            Black = 0xF
        }

        public CommTrace()
            : this(Logging.SeverityMap.Enabled)
        {
        }

        /// <summary>
        /// Registers one color property per severity, each a "Foreground;Background" string built
        /// by MakeProperty, for example "Gray;Black" for debug messages.
        /// </summary>
        public CommTrace(IReadOnlySeverityMap map)
            : base(
                "CommTrace",
                map,
                MakeProperty(Property.DebugMessageColor, Foreground.Gray, Background.Black),
                MakeProperty(Property.NoticeMessageColor, Foreground.Gray, Background.Black),
                MakeProperty(Property.InformationalMessageColor, Foreground.Gray, Background.Black),
                MakeProperty(Property.WarningMessageColor, Foreground.Yellow, Background.Black),
                MakeProperty(Property.ErrorMessageColor, Foreground.Red, Background.Black))
        {
        }

        /// <summary>
        /// Looks up a color property through the base string indexer by the enum member's name.
        /// </summary>
        public Property<Variant> this[Property property]
        {
            get
            {
                return this[property.ToString()];
            }
        }

        /// <summary>
        /// The message is dropped when no pipe is connected or a connect attempt is still inside
        /// its five-second wait.
        /// </summary>
        public static void Trace(Foreground foreground, Background background, string message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            NamedPipeClientStream pipe;
            if (TryGetPipe(out pipe))
            {
                var encoding = Encoding.Unicode;
                var reservedLength = encoding.GetByteCount(message);
                // Seven header bytes followed by the UTF-16 message; for "Hi" GetByteCount gives
                // 4, so the array holds 11 bytes.
                var encodedData = new byte[7 + reservedLength];

                encodedData[0x0] = 11;  // \v
                encodedData[0x1] = 0x7E;// ~
                encodedData[0x2] = (byte)'B';
                encodedData[0x3] = (byte)((byte)background + (byte)'A');
                encodedData[0x4] = 0x7E;// ~
                encodedData[0x5] = (byte)'C';
                // Yellow, for example, gives 'A' + 2 = 'C'.
                encodedData[0x6] = (byte)((byte)foreground + (byte)'A');

                // The encoded text starts at offset 7, straight after the header, and fills
                // exactly the bytes reserved by GetByteCount.
                encoding.GetBytes(message, 0, message.Length, encodedData, 7);

                Write(pipe, encodedData, 0, encodedData.Length);
            }
        }

        /// <summary>
        /// Calls to these overloads are left out at compile time by callers built without the DEBUG
        /// symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(Foreground foreground, string message)
        {
            Trace(foreground, Background.Black, message);
        }

        [Conditional("DEBUG")]
        public static void Debug(Foreground foreground, Background background, string message)
        {
            Trace(foreground, background, message);
        }

        protected override void WriteToTarget(Severity severity, string message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            // The map starts with all five severities, so indexing throws only for a severity
            // outside them.
            var colors = _severityToColorMap[severity];
            Trace(colors.Item1, colors.Item2, message);
        }

        protected override void OnCustomPropertyChanged(Property<Variant> property)
        {
            // The property name is parsed back to a Property member, with Unknown as the fallback
            // for any other name.
            var comTracePropertyItem = EnumType.Parse(property.Name, false, Property.Unknown);
            var colorValues = property.Value.AsString().Split(';');
            if (colorValues != null)
            {
                // A value without a ';', such as "Yellow", splits into one part, so the background
                // takes Black from the Length check below.
                var foreground = colorValues.Length > 0
                    ? EnumType.Parse(colorValues[0], false, Foreground.Gray)
                    : Foreground.Gray;

                var background = colorValues.Length > 1
                    ? EnumType.Parse(colorValues[1], false, Background.Black)
                    : Background.Black;

                var severity = s_propertyToSeverity[comTracePropertyItem];
                _severityToColorMap[severity] = Tuple.Create(foreground, background);
            }
        }

        private static Tuple<string, Variant> MakeProperty(Property property, Foreground foreground, Background background)
        {
            return Tuple.Create(
                property.ToString(),
                new Variant(foreground.ToString() + ";" + background.ToString()));
        }

        private static bool TryGetPipe(out NamedPipeClientStream pipe)
        {
            pipe = s_pipe;
            if (pipe != null)
            {
                return true;
            }

            var now = DateTime.UtcNow;
            lock (s_sync)
            {
                // Within five seconds of the last attempt or teardown this returns false without
                // trying to connect.
                if (!s_lastConnectAttempt.Expired(now, TimeSpan.FromSeconds(5)))
                {
                    return false;
                }

                // Remember the attempt to connect.
                s_lastConnectAttempt = now;

                try
                {
                    pipe = new NamedPipeClientStream(
                        serverName: ".",
                        pipeName: "CommTrace",
                        direction: PipeDirection.Out);
                    // A zero timeout makes the connect fail at once when no server is listening,
                    // rather than blocking the logging caller.
                    pipe.Connect(0);
                }
                catch (IOException)
                {
                    pipe.Close();
                    pipe = null;
                }
                catch (TimeoutException)
                {
                    pipe.Close();
                    pipe = null;
                }

                // Assign the global pipe handle.
                s_pipe = pipe;
            }

            // False leaves s_pipe null until the next five-second window allows another attempt.
            return (pipe != null);
        }

        /// <summary>
        /// Starts an asynchronous write so the caller does not wait on the pipe; EndWrite, Flush
        /// and error handling run later in the callback.
        /// </summary>
        private static void Write(NamedPipeClientStream pipe, byte[] encodedData, int offset, int length)
        {
            try
            {
                pipe.BeginWrite(
                    encodedData,
                    offset,
                    length,
                    (result) =>
                    {
                        try
                        {
                            pipe.EndWrite(result);
                            pipe.Flush();
                        }
                        catch (ObjectDisposedException)
                        {
                            // A closed or broken pipe is dropped so a later Trace reconnects after
                            // the rate-limit window.
                            DisposePipe();
                        }
                        catch (IOException)
                        {
                            DisposePipe();
                        }
                    },
                    state: null);
            }
            catch
            {
                // Any exception from starting the write also drops the pipe.
                DisposePipe();
            }
        }

        /// <summary>
        /// Tears down only the pipe currently stored; the time stamp written here delays the next
        /// connect attempt by five seconds.
        /// </summary>
        private static void DisposePipe()
        {
            lock (s_sync)
            {
                if (s_pipe != null)
                {
                    // Remember that attempt to connect as a simple rate limiter.
                    s_lastConnectAttempt = DateTime.UtcNow;

                    // Dispose the named pipe.
                    s_pipe.Dispose();
                    s_pipe = null;
                }
            }
        }
    }
}
