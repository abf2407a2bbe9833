/*
 * Checks the process-wide FileCache against a temporary directory. CacheResource stores bytes
 * under an identifier and timestamp and returns a readable stream. Get returns a stream only when
 * both the identifier and the timestamp match, and null otherwise. CacheFile returns the contents
 * of a source file through the cache. Each test instance uses a fresh identifier, and Dispose
 * deletes both possible file paths for it.
 */
using vsmPanel.Services;
using Xunit;

namespace vsmPanel.Tests.Services;

public class FileCacheTests : IDisposable
{
    static readonly string Dir = Path.Combine(Path.GetTempPath(), "vsmPanel.Tests.FileCache");
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens. xUnit builds a new instance for each
    /// test, so each test gets its own identifier.
    /// </summary>
    readonly string _id = "resource-" + Guid.NewGuid().ToString("N");

    public FileCacheTests()
    {
        // The directory is created before Initialize is handed it.
        Directory.CreateDirectory(Dir);
        // The cache is process-wide: only the first call chooses the directory.
        FileCache.Initialize(Dir);
    }

    public void Dispose()
    {
        // The cache joins directory and name with a backslash, which on Linux is part of the name.
        foreach (string path in new[] { FileCache.BaseDir + "\\" + _id, Path.Combine(FileCache.BaseDir, _id) })
            File.Delete(path);
    }

    /// <summary>
    /// Disposes the stream it is given, so every cache stream read through this helper is closed
    /// afterwards.
    /// </summary>
    static byte[] ReadAll(Stream stream)
    {
        using (stream)
        using (var copy = new MemoryStream())
        {
            stream.CopyTo(copy);
            return copy.ToArray();
        }
    }

    [Fact]
    public void CacheResource_IsFoundAgainByIdentifierAndTimestamp()
    {
        var modified = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        byte[] data = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };

        // Nothing is stored yet, so Get returns null.
        Assert.Null(FileCache.Get(_id, modified));
        Assert.Equal(data, ReadAll(FileCache.CacheResource(_id, modified, data)));

        Assert.Equal(data, ReadAll(FileCache.Get(_id, modified)));
        // A timestamp one second later does not match the stored copy, and neither does a
        // different identifier.
        Assert.Null(FileCache.Get(_id, modified.AddSeconds(1)));
        Assert.Null(FileCache.Get("other-" + _id, modified));
    }

    [Fact]
    public void CacheResource_WithANewTimestampReplacesTheStoredCopy()
    {
        var first = new DateTime(2026, 3, 1, 12, 0, 0, DateTimeKind.Utc);
        var second = first.AddMinutes(5);
        // Each returned stream is disposed before the next call.
        FileCache.CacheResource(_id, first, new byte[] { 1 }).Dispose();

        FileCache.CacheResource(_id, second, new byte[] { 2, 2 }).Dispose();

        // The earlier timestamp is no longer found.
        Assert.Null(FileCache.Get(_id, first));
        Assert.Equal(new byte[] { 2, 2 }, ReadAll(FileCache.Get(_id, second)));
    }

    [Fact]
    public void CacheFile_WhileTheCachedCopyIsOpenReadsTheSourceFile()
    {
        // The source file lives in its own subdirectory of the cache directory.
        var source = Path.Combine(Dir, "source", _id);
        Directory.CreateDirectory(Path.GetDirectoryName(source));
        File.WriteAllBytes(source, new byte[] { 7, 8, 9 });

        // The first cached stream stays open while CacheFile runs again, and the second call must
        // still return the source bytes.
        using (var first = FileCache.CacheFile(source))
        {
            Assert.Equal(new byte[] { 7, 8, 9 }, ReadAll(FileCache.CacheFile(source)));
        }

        // After the first stream is closed, caching again returns the same bytes.
        Assert.Equal(new byte[] { 7, 8, 9 }, ReadAll(FileCache.CacheFile(source)));
        File.Delete(source);
    }
}
