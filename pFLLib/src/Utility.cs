/*
 * Helpers shared by the reader and writer: logging that is skipped when no writer is given, and a
 * readable byte count.
 */
using System.IO;

namespace pFLLib
{
  internal class Utility
  {
    public static void Log(TextWriter log, string format, params object[] args)
    {
      if (log != null)
        log.Write(format, args);
    }

    public static void LogLine(TextWriter log, string format, params object[] args)
    {
      if (log != null)
        log.WriteLine(format, args);
    }

    public static string ByteCountString(int byteCount)
    {
      // The thresholds are strict: 1024 prints '1024 Bytes', 1536 prints '1.50 KB', and exactly
      // 1048576 prints '1024.00 KB'.
      if (byteCount > 1048576)
        return (byteCount / (1024.0 * 1024.0)).ToString("0.00") + " MB";

      if (byteCount > 1024)
        return (byteCount / 1024.0).ToString("0.00") + " KB";

      return byteCount + " Bytes";
    }
  }
}
