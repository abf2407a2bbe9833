namespace vsmPanel.Lib.Serialization;

/// <summary>
/// The medium an IArchivable stores itself into and loads itself from. Nothing in the code base
/// reads or writes through it yet, so it declares no members.
/// </summary>
public abstract class Archive
{
}
