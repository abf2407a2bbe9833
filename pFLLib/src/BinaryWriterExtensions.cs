/*
 * Writing counterparts to the reader helpers. Strings are written as raw characters in the
 * writer's encoding with no length prefix, so the reader must know where each string ends.
 */
using System.IO;

namespace pFLLib
{
  internal static class BinaryWriterExtensions
  {
    public static void WriteByte(this BinaryWriter writer, byte value)
    {
      writer.Write(value);
    }

    public static void WriteBytes(this BinaryWriter writer, params byte[] value)
    {
      writer.Write(value);
    }

    public static void WriteSzString(this BinaryWriter writer, string value)
    {
      writer.Write(value.ToCharArray());
      // This zero byte is the terminator that ReadSzString stops at.
      writer.WriteByte(0);
    }

    public static void WriteChars(this BinaryWriter writer, string value)
    {
      writer.Write(value.ToCharArray());
    }
  }
}
