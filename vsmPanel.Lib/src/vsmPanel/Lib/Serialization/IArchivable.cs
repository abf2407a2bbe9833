/*
 * Contract for types that write their state to, and read it back from, an Archive.
 */
namespace vsmPanel.Lib.Serialization;

public interface IArchivable
{
    void Store(Archive oArchive);
    void Load(Archive oArchive);
}
