/*
 * Helpers for reading the package format: checking fixed magic text, reading zero-terminated
 * strings and discarding unused bytes. Characters are decoded with the reader's own encoding.
 */
using System.Collections.Generic;
using System.IO;

namespace pFLLib
{
  internal static class BinaryReaderExtensions
  {
    public static void AssertChars(this BinaryReader reader, string expectedValue)
    {
      // Throws ArgumentException when the characters read differ from the expected magic text.
      if (new string(reader.ReadChars(expectedValue.Length)) != expectedValue)
        throw new System.ArgumentException();
    }

    public static string ReadSzString(this BinaryReader reader)
    {
      var chars = new List<char>();
      char value;
      // The NUL terminator is consumed but not returned, and an end of stream before it throws.
      while ((value = reader.ReadChar()) != '\u0000')
        chars.Add(value);
      return new string(chars.ToArray());
    }

    public static void SkipBytes(this BinaryReader reader, int count)
    {
      reader.ReadBytes(count);
    }
  }
}
