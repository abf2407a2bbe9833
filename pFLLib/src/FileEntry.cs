/*
 * Describes one file carried in a package: its location on disk, its launch arguments, its role
 * and an optional version. All of these are set once, at construction.
 */
using System.IO;

namespace pFLLib
{
  public class FileEntry
  {
    #region Properties

    public string Path { get; private set; }
    public string Args { get; private set; }
    public FileEntryType Type { get; private set; }
    public System.Version Version { get; private set; }

    #endregion Properties

    #region Constructors

    public FileEntry(string path, string args, FileEntryType type, System.Version version = null)
    {
      Path = path;
      Args = args;
      Type = type;
      // A null version means none, and the writer stores it as an empty string.
      Version = version;
    }

    #endregion Constructors

    public void Dump(TextWriter writer)
    {
      writer.WriteLine("Path:      {0}", Path);
      writer.WriteLine("Arguments: {0}", Args);
      writer.WriteLine("Type:      {0}", Type);
      writer.WriteLine("Version:   {0}", Version);
    }
  }
}
