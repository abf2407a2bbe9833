/*
 * Routes debug and trace text to CommTrace.Trace with a foreground and background color, through
 * one private InternalWrite that every overload ends in. The Write, WriteLine and WriteLineIf
 * overloads carry the DEBUG condition and TraceLine carries TRACE, so call sites built without
 * that symbol drop the call, argument evaluation included. The overloads differ only in whether
 * they apply string.Format, whether they append "\n", and which colors they default to: gray on
 * black, or dark magenta on black for traces. The static Suppress flag silences all of them at run
 * time.
 */
using System.Diagnostics;
using Lanrotor.Common.Logging.Collectors;

namespace vsmPanel.Services
{
    public static class DebugOut
    {
        /// <summary>
        /// When true, InternalWrite discards every message; it is read on each call, so a change
        /// applies from the next write on.
        /// </summary>
        public static bool Suppress
        {
            get;
            set;
        }

        [Conditional("DEBUG")]
        public static void Write(string message)
        {
            InternalWrite(message, CommTrace.Foreground.Gray, CommTrace.Background.Black);
        }

        /// <summary>
        /// With arguments, message is a format string: literal braces in it must be doubled, and a
        /// placeholder index beyond args throws FormatException.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Write(string message, params object[] args)
        {
            InternalWrite(string.Format(message, args), CommTrace.Foreground.Gray, CommTrace.Background.Black);
        }


        [Conditional("DEBUG")]
        public static void Write(string message,
            CommTrace.Foreground color,
            CommTrace.Background backgroundColor = CommTrace.Background.Black)
        {
            InternalWrite(message, color, backgroundColor);
        }


        /// <summary>
        /// Because backgroundColor comes before args, callers must pass a background explicitly
        /// before any format arguments.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Write(string message,
            CommTrace.Foreground color,
            CommTrace.Background backgroundColor = CommTrace.Background.Black, params object[] args)
        {
            InternalWrite(string.Format(message, args), color, backgroundColor);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string message)
        {
            InternalWrite(message + "\n", CommTrace.Foreground.Gray, CommTrace.Background.Black);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string message, CommTrace.Foreground color)
        {
            InternalWrite(message + "\n", color, CommTrace.Background.Black);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] args)
        {
            InternalWrite(string.Format(format, args) + "\n", CommTrace.Foreground.Gray, CommTrace.Background.Black);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string format, CommTrace.Foreground color, params object[] args)
        {
            InternalWrite(string.Format(format, args) + "\n", color, CommTrace.Background.Black);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string message,
            CommTrace.Foreground color,
            CommTrace.Background backgroundColor)
        {
            InternalWrite(message + "\n", color, backgroundColor);
        }


        [Conditional("DEBUG")]
        public static void WriteLine(string format,
            CommTrace.Foreground color,
            CommTrace.Background backgroundColor, params object[] args)
        {
            InternalWrite(string.Format(format, args) + "\n", color, backgroundColor);
        }


        /// <summary>
        /// A null object prints "(null)"; a string argument binds to the string overloads instead,
        /// so this one serves other objects.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLine(
            object obj,
            CommTrace.Foreground color = CommTrace.Foreground.Gray,
            CommTrace.Background backgroundColor = CommTrace.Background.Black)
        {
            InternalWrite(((obj == null) ? "(null)" : obj.ToString()) + "\n", color, backgroundColor);
        }


        /// <summary>
        /// The format is applied only when condition is true, so a false condition costs no
        /// formatting, though the caller still builds the argument array.
        /// </summary>
        [Conditional("DEBUG")]
        public static void WriteLineIf(bool condition, string format,
            CommTrace.Foreground color,
            CommTrace.Background backgroundColor, params object[] args)
        {
            if (condition)
            {
                InternalWrite(string.Format(format, args) + "\n", color, backgroundColor);
            }
        }


        [Conditional("DEBUG")]
        public static void WriteLineIf(bool condition, string format, params object[] args)
        {
            if (condition)
            {
                InternalWrite(string.Format(format, args) + "\n", CommTrace.Foreground.Gray, CommTrace.Background.Black);
            }
        }


        /// <summary>
        /// Governed by the TRACE symbol rather than DEBUG, so trace lines can appear in builds
        /// where the Write methods are dropped.
        /// </summary>
        [Conditional("TRACE")]
        public static void TraceLine(string message)
        {
            InternalWrite(message + "\n", CommTrace.Foreground.DarkMagenta, CommTrace.Background.Black);
        }


        [Conditional("TRACE")]
        public static void TraceLine(string format, params object[] args)
        {
            InternalWrite(string.Format(format, args) + "\n", CommTrace.Foreground.DarkMagenta,
                CommTrace.Background.Black);
        }

        /// <summary>
        /// Single sink for all overloads; any line break is already in message when the caller
        /// asked for one.
        /// </summary>
        static void InternalWrite(string message, CommTrace.Foreground color, CommTrace.Background backgroundColor)
        {
            if (!Suppress)
            {
                CommTrace.Trace(color, backgroundColor, message);
            }
        }
    }
}
