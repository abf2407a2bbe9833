/*
 * In-memory model of a package: the header fields plus the file entries. PflReader returns it and
 * PflWriter consumes it. Dump prints a readable summary with the entries numbered from 01.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pFLLib
{
  public class PflPackage
  {
    #region Properties

    public string Moniker { get; private set; }
    public ushort ClassId { get; private set; }
    public ushort Version { get; private set; }
    /// <summary>
    /// Both Dump and the writer call Count and then enumerate this sequence, so it is walked twice.
    /// </summary>
    public IEnumerable<FileEntry> Files { get; private set; }

    #endregion Properties

    #region Constructors

    public PflPackage(string moniker, ushort classId, ushort version, IEnumerable<FileEntry> files)
    {
      Moniker = moniker;
      ClassId = classId;
      Version = version;
      Files = files;
    }

    #endregion Constructors

    public void Dump(TextWriter writer)
    {
      var count = 1;

      writer.WriteLine("Moniker: {0}", Moniker);
      // Class id and version print as four hex digits, so 258 shows as 0102.
      writer.WriteLine("ClassId: {0:X4}", ClassId);
      writer.WriteLine("Version: {0:X4}", Version);

      writer.WriteLine("{0} Files:", Files.Count());

      foreach (var file in Files)
      {
        writer.WriteLine("--------------------- {0:00}", count);

        file.Dump(writer);

        count++;
      }
      writer.WriteLine("------------------------");
    }
  }
}
