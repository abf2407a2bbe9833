/*
 * Round-trips pFL packages. Each test writes a PflPackage to memory with PflWriter and reads it
 * back with PflReader into an out directory under a unique temporary root. The tests check that
 * names, ids, version, file contents, types, versions and arguments survive. They also check that
 * an entry name pointing outside the target directory and a stream without a valid header are both
 * rejected.
 */
using System.Text;
using pFLLib;
using Xunit;

namespace vsmPanel.Tests.Lanrotor;

public sealed class PflPackageTests : IDisposable
{
    /// <summary>
    /// A new GUID per test instance keeps the roots of separate tests apart.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "pfl-" + Guid.NewGuid().ToString("N"));

    public PflPackageTests()
    {
        Directory.CreateDirectory(_root);
        // The reader sets Windows ACLs only on an extraction directory it has to create.
        Directory.CreateDirectory(Path.Combine(_root, "out", "xpFL"));
    }

    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so each root is
    /// deleted when its test ends.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, true);

    private string Source(string name, byte[] content)
    {
        var path = Path.Combine(_root, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>
    /// The stream is rewound so the reader starts at the package header.
    /// </summary>
    private static MemoryStream WritePackage(PflPackage package)
    {
        var stream = new MemoryStream();
        PflWriter.Write(package, stream);
        stream.Position = 0;
        return stream;
    }

    [Fact]
    public void Package_written_and_read_back_gives_same_files_and_types()
    {
        // 40000 bytes following the pattern i*7 truncated to a byte, so the content is larger than
        // a trivial file and not uniform.
        var setup = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
        var readme = Encoding.UTF8.GetBytes("firmware notes");
        var package = new PflPackage("vsmPanelFirmware", 0x0102, 0x0305, new[]
        {
            new FileEntry(Source("setup.exe", setup), "/quiet", FileEntryType.Installer, new Version(1, 2, 3, 4)),
            new FileEntry(Source("readme.txt", readme), null, FileEntryType.Content),
        });

        var read = PflReader.Read(WritePackage(package), Path.Combine(_root, "out"));

        Assert.Equal(("vsmPanelFirmware", (ushort)0x0102, (ushort)0x0305), (read.Moniker, read.ClassId, read.Version));
        var files = read.Files.ToArray();
        Assert.Equal(2, files.Length);
        Assert.Equal(("setup.exe", FileEntryType.Installer, new Version(1, 2, 3, 4), "/quiet"),
            (Path.GetFileName(files[0].Path), files[0].Type, files[0].Version, files[0].Args));
        Assert.Equal(setup, File.ReadAllBytes(files[0].Path));
        // A null argument string comes back as "", and a Content entry has no version.
        Assert.Equal(("readme.txt", FileEntryType.Content, (Version)null, ""),
            (Path.GetFileName(files[1].Path), files[1].Type, files[1].Version, files[1].Args));
        Assert.Equal(readme, File.ReadAllBytes(files[1].Path));
    }

    [Fact]
    public void Entry_name_leading_out_of_the_target_directory_is_rejected()
    {
        var package = new PflPackage("m", 1, 1, new[] { new FileEntry(Source("..Xevil", new byte[] { 1 }), null, FileEntryType.Content) });
        var bytes = WritePackage(package).ToArray();
        var at = bytes.AsSpan().IndexOf("..Xevil"u8);
        // at+2 is the 'X', so the name becomes "../evil". It keeps the same length, so the rest of
        // the written package is unchanged.
        bytes[at + 2] = (byte)'/';

        Assert.Throws<InvalidDataException>(() => PflReader.Read(new MemoryStream(bytes), Path.Combine(_root, "out")));
        // No file may be created outside the out directory.
        Assert.False(File.Exists(Path.Combine(_root, "evil")));
    }

    [Fact]
    public void Stream_without_package_header_is_rejected()
    {
        // Ten ASCII bytes that begin with "*PFL" but do not form a header the reader accepts.
        Assert.Throws<ArgumentException>(() => PflReader.Read(new MemoryStream(Encoding.ASCII.GetBytes("*PFL\0\0\0\0\0\0")), Path.Combine(_root, "out")));
    }
}
