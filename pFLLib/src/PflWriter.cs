/*
 * Serializes a PflPackage into the layout that PflReader parses: the header, then each file's
 * metadata followed by its content, read from disk. Everything is first built in a MemoryStream,
 * because two size fields are only known after the data that follows them is written. Those fields
 * are filled in by seeking back, and only then is the whole buffer copied to the output stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using static pFLLib.BinaryWriterExtensions;
using static pFLLib.EncodingParameters;
using static pFLLib.Utility;

namespace pFLLib
{
  public static class PflWriter
  {
    #region Public

    public static void Write(PflPackage package, string path, TextWriter log = null)
    {
      using (var file = File.Create(path))
        Write(package, file, log);
    }

    public static void Write(PflPackage package, Stream stream, TextWriter log = null)
    {
      WriteImpl(package, stream, log);
    }

    #endregion Public

    #region Private

    private static void WriteImpl(PflPackage package, Stream stream, TextWriter log)
    {
      using (var memoryStream = new MemoryStream())
      using (var writer = new BinaryWriter(memoryStream, Encoding.Default))
      {
        writer.WriteChars(HeaderMagicChars);
        writer.Write(package.Version);
        writer.WriteBytes(0x02, 0x00, 0x00, 0x00);
        writer.Write(package.ClassId);
        writer.WriteBytes(0x00, 0x00, 0x00, 0x00);
        writer.WriteSzString(package.Moniker);
        writer.WriteSzString(string.Empty);
        writer.WriteByte(0x00);

        writer.WriteChars(ExtendedHeaderMagicChars);

        // dataStart marks the size placeholder. The stored size counts the bytes after that int,
        // so 1000 bytes written from dataStart store 996.
        var dataStart = memoryStream.Length;
        writer.Write(0);
        writer.Write(1);
        writer.Write(0);

        var files = package.Files;
        writer.Write(files.Count());

        foreach (var file in files)
          WriteFileEntry(writer, file, log);

        var size = (memoryStream.Length - dataStart) - 4;

        memoryStream.Position = dataStart;
        // Writing here leaves the position in the middle of the buffer. That does not matter,
        // because WriteTo copies the whole buffer.
        writer.Write((int)(size & 0xFFFFFFFF));

        memoryStream.WriteTo(stream);
      }
    }

    private static void WriteFileEntry(BinaryWriter writer, FileEntry file, TextWriter log)
    {
      var stream = writer.BaseStream;

      // The writer only appends, so the current length marks this entry's size placeholder.
      var headerStart = stream.Length;
      writer.Write(0);
      writer.Write(0);

      Log(log, "Writing {0}...", file.Path);

      // Only the file name is stored, not its directory.
      var name = Path.GetFileName(file.Path);
      var version = file.Version != null ? file.Version.ToString() : string.Empty;

      int type = (int)file.Type;

      writer.Write(type);
      writer.Write(name);
      writer.Write(version);
      writer.Write(file.Args ?? string.Empty);

      using (var contentStream = File.OpenRead(file.Path))
      {
        var length = (int)(contentStream.Length & 0xFFFFFFFF);

        writer.Write(length);

        int read;
        var buffer = new byte[16384];

        while ((read = contentStream.Read(buffer, 0, buffer.Length)) > 0)
          writer.Write(buffer, 0, read);

        LogLine(log, " DONE: {0}", ByteCountString(length));
      }

      // Counts everything written after the size int itself, including the file content.
      var headerSize = (stream.Length - headerStart) - 4;

      stream.Position = headerStart;
      writer.Write((int)(headerSize & 0xFFFFFFFF));

      // Returns to the end so that the next entry is appended after this one.
      stream.Seek(0, SeekOrigin.End);
    }

    #endregion Private
  }
}
