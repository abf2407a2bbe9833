using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Logging.Extensions
{
    /// <summary>
    /// Represents logger writer extensions.
    /// </summary>
    public static class LogWriterExtensions
    {
        /// <summary>
        /// Writes formatted message to the log passed to the extension method.
        /// </summary>
        /// <typeparam name="A0">Type of first parameter.</typeparam>
        /// <param name="writer">Writer to extend.</param>
        /// <param name="format">Format string.</param>
        /// <param name="arg0">First argument of format string.</param>
        /// <param name="severity">Logging severity.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write<A0>(this ILogWriter writer, Severity severity, string format, A0 arg0)
        {
            // The format string is only evaluated for enabled severities, so arguments are not
            // formatted or boxed into a string when the writer would discard the message.
            if (writer.IsEnabled(severity))
            {
                // string.Format throws FormatException when the format string refers to more
                // arguments than are given, but only when the severity is enabled.
                writer.Write(severity, string.Format(format, arg0));
            }
        }

        /// <summary>
        /// Writes formatted message to the log passed to the extension method.
        /// </summary>
        /// <typeparam name="A0">Type of first parameter.</typeparam>
        /// <typeparam name="A1">Type of second parameter.</typeparam>
        /// <param name="writer">Writer to extend.</param>
        /// <param name="format">Format string.</param>
        /// <param name="arg0">First argument of format string.</param>
        /// <param name="arg1">Second argument of format string.</param>
        /// <param name="severity">Logging severity.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write<A0, A1>(this ILogWriter writer, Severity severity, string format,
            A0 arg0, A1 arg1)
        {
            // Same gate as the one-argument overload; disabled severities cost only the IsEnabled
            // call.
            if (writer.IsEnabled(severity))
            {
                writer.Write(severity, string.Format(format, arg0, arg1));
            }
        }

        /// <summary>
        /// Writes formatted message to the log passed to the extension method.
        /// </summary>
        /// <typeparam name="A0">Type of first parameter.</typeparam>
        /// <typeparam name="A1">Type of second parameter.</typeparam>
        /// <typeparam name="A2">Type of third parameter.</typeparam>
        /// <param name="writer">Writer to extend.</param>
        /// <param name="format">Format string.</param>
        /// <param name="arg0">First argument of format string.</param>
        /// <param name="arg1">Second argument of format string.</param>
        /// <param name="arg2">Third argument of format string.</param>
        /// <param name="severity">Logging severity.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write<A0, A1, A2>(this ILogWriter writer, Severity severity, string format,
            A0 arg0, A1 arg1, A2 arg2)
        {
            // Same gate as the one-argument overload; disabled severities cost only the IsEnabled
            // call.
            if (writer.IsEnabled(severity))
            {
                writer.Write(severity, string.Format(format, arg0, arg1, arg2));
            }
        }

        /// <summary>
        /// Writes formatted message to the log passed to the extension method.
        /// </summary>
        /// <typeparam name="A0">Type of first parameter.</typeparam>
        /// <typeparam name="A1">Type of second parameter.</typeparam>
        /// <typeparam name="A2">Type of third parameter.</typeparam>
        /// <typeparam name="A3">Type of fourth parameter.</typeparam>
        /// <param name="writer">Writer to extend.</param>
        /// <param name="format">Format string.</param>
        /// <param name="arg0">First argument of format string.</param>
        /// <param name="arg1">Second argument of format string.</param>
        /// <param name="arg2">Third argument of format string.</param>
        /// <param name="arg3">Fourth argument of format string.</param>
        /// <param name="severity">Logging severity.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write<A0, A1, A2, A3>(this ILogWriter writer, Severity severity, string format,
            A0 arg0, A1 arg1, A2 arg2, A3 arg3)
        {
            // Same gate as the one-argument overload; disabled severities cost only the IsEnabled
            // call.
            if (writer.IsEnabled(severity))
            {
                writer.Write(severity, string.Format(format, arg0, arg1, arg2, arg3));
            }
        }

        /// <summary>
        /// Writes formatted message to the log passed to the extension method.
        /// </summary>
        /// <typeparam name="A0">Type of first parameter.</typeparam>
        /// <typeparam name="A1">Type of second parameter.</typeparam>
        /// <typeparam name="A2">Type of third parameter.</typeparam>
        /// <typeparam name="A3">Type of fourth parameter.</typeparam>
        /// <typeparam name="A4">Type of fifth parameter.</typeparam>
        /// <param name="writer">Writer to extend.</param>
        /// <param name="format">Format string.</param>
        /// <param name="arg0">First argument of format string.</param>
        /// <param name="arg1">Second argument of format string.</param>
        /// <param name="arg2">Third argument of format string.</param>
        /// <param name="arg3">Fourth argument of format string.</param>
        /// <param name="arg4">Fifth argument of format string.</param>
        /// <param name="severity">Logging severity.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Write<A0, A1, A2, A3, A4>(this ILogWriter writer, Severity severity, string format,
            A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
        {
            // Same gate as the one-argument overload; disabled severities cost only the IsEnabled
            // call.
            if (writer.IsEnabled(severity))
            {
                writer.Write(severity, string.Format(format, arg0, arg1, arg2, arg3, arg4));
            }
        }
    }
}
