/*
 * Unpacks a package stream. It parses the fixed header, then reads each file entry and copies its
 * bytes into an extraction directory, and it returns a PflPackage whose entries point at the
 * extracted files. The header fields are read in the order PflWriter emits them. Entries are read
 * strictly one after another, because each entry's content follows its own header in the stream.
 * CreateTempPath makes the directory before parsing starts, and each entry path is checked against
 * that directory before anything is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

using static pFLLib.BinaryReaderExtensions;
using static pFLLib.EncodingParameters;
using static pFLLib.Utility;

namespace pFLLib
{
  public static class PflReader
  {
    #region Public

    public static PflPackage Read(string path, string tempPath = null, TextWriter log = null, int? limit = null)
    {
      using (var file = File.OpenRead(path))
        return Read(file, tempPath, log, limit);
    }

    public static PflPackage Read(Stream stream, string tempPath = null, TextWriter log = null, int? limit = null)
    {
      return ReadImpl(stream, tempPath, log, limit);
    }

    #endregion Public

    #region Private

    private static PflPackage ReadImpl(Stream stream, string tempPath, TextWriter log, int? limit = null)
    {
      var targetPath = CreateTempPath(tempPath);

      LogLine(log, "Created target directory: {0}", targetPath);

      ushort version, classId;
      string moniker;

      var files = new List<FileEntry>();

      // Disposing this reader also disposes the stream, so a caller's stream is closed when this
      // method returns.
      using (var reader = new BinaryReader(stream, Encoding.Default))
      {
        reader.AssertChars(HeaderMagicChars);
        version = reader.ReadUInt16();
        // These are the four bytes that the writer fills with 02 00 00 00.
        reader.SkipBytes(4);

        classId = reader.ReadUInt16();
        reader.SkipBytes(4);

        moniker = reader.ReadSzString();
        // The skipped byte and the discarded string take up the terminator of the writer's empty
        // string and its padding zero.
        reader.SkipBytes(1);

        LogLine(log, "Reading package '{0}' (v{1:X4}, class {2:X4})", moniker, version, classId);

        reader.ReadSzString();

        reader.AssertChars(ExtendedHeaderMagicChars);
        // These three ints are ignored: the size field that the writer fills in afterwards, then
        // its 1 and its 0.
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();

        var fileCount = reader.ReadInt32();
        // A comparison with a null limit is false, so a null limit reads all files. With 10 files,
        // a limit of 3 reads 3 and a limit of 20 reads 10.
        var count = limit <= fileCount ? limit : fileCount;

        LogLine(log, "Extracting {0} files...", count);

        for (int i = 0; i < count; i++)
          files.Add(ReadFileEntry(reader, targetPath, log));
      }

      return new PflPackage(moniker, classId, version, files);
    }

    private static string CreateTempPath(string specifiedTempPath)
    {
      // A given temp path is reused as it is. Otherwise a new GUID-named folder gives each call
      // its own directory.
      var path = specifiedTempPath != null
        ? Path.Combine(specifiedTempPath, "xpFL")
        : Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "xpFL");

      // The access rule is set only when the directory is created here; an existing directory
      // keeps its permissions.
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);

        var dinfo = new DirectoryInfo(path);
        var ds = new DirectorySecurity();

        var user = WindowsIdentity.GetCurrent().User;
        // Grants the current Windows user full control. The InheritOnly flag makes the rule apply
        // to the files and subfolders inside, not to the directory itself.
        var fsRule = new FileSystemAccessRule(user, FileSystemRights.FullControl, InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
        ds.SetAccessRule(fsRule);

        dinfo.SetAccessControl(ds);
      }

      return path;
    }

    private static FileEntry ReadFileEntry(BinaryReader reader, string targetPath, TextWriter log)
    {
      // Skips the entry's size field and the zero int that PflWriter writes after it.
      reader.ReadInt32();
      reader.ReadInt32();

      var type = (FileEntryType)reader.ReadInt32();
      // These are 7-bit length-prefixed strings, the format BinaryWriter.Write(string) produces on
      // the writer side.
      var name = reader.ReadString();
      var version = reader.ReadString();
      var arguments = reader.ReadString();
      var length = reader.ReadInt32();

      var path = Path.Combine(targetPath, name);

      // Rejects names such as '..\x' or rooted paths, which would resolve outside the extraction
      // directory.
      if (!IsInsideDirectory(targetPath, path))
        throw new InvalidDataException(string.Format("File entry name '{0}' does not resolve to a location inside the target directory.", name));

      Log(log, "Extracting {0} ({1})...", name, ByteCountString(length));

      // Exactly length bytes are copied, so the next entry's header starts right after this
      // content. File.Create overwrites any existing file with the same name.
      using (var file = File.Create(path))
        StreamCopy(reader.BaseStream, file, length);

      LogLine(log, "{0}", path);

      // An empty version string becomes null; a malformed one makes the Version constructor throw.
      Version ver = !string.IsNullOrEmpty(version) ? new Version(version) : null;

      return new FileEntry(path, arguments, type, ver);
    }

    private static bool IsInsideDirectory(string directory, string path)
    {
      var basePath = Path.GetFullPath(directory);
      // The trailing separator stops a sibling folder such as 'C:\a\xpFLold' from matching
      // 'C:\a\xpFL'.
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
        basePath += Path.DirectorySeparatorChar;

      return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
    }

    private static void StreamCopy(Stream source, Stream target, int length)
    {
      var buffer = new byte[16384];

      var count = 0;
      // Copies in chunks of at most 16384 bytes, so a length of 40000 takes reads of 16384, 16384
      // and 7232. A read that returns zero means the stream ended early.
      while (count < length)
      {
        var read = Math.Min(buffer.Length, length - count);
        var size = source.Read(buffer, 0, read);

        if (size == 0)
          throw new Exception("Less bytes in source package than expected!");

        target.Write(buffer, 0, size);
        count += size;
      }
    }

    #endregion Private
  }
}
