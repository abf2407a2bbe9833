namespace vsmPanel.Data;

/// <summary>
/// Defines storage object kind enumeration.
/// </summary>
public enum StorageObjectKind
{
    /// <summary>
    /// Denotes an invalid value. Use <see cref="StorageObject.IsValid"/> instead.
    /// </summary>
    Invalid = 0x0,

    /// <summary>
    /// Denotes a logical storage container.
    /// </summary>
    Folder = 0x1,

    /// <summary>
    /// Denotes a storage <see cref="Media.MediaType.Harddisc"/>.
    /// </summary>
    Bin = 0x2,

    /// <summary>
    /// Denotes a media having media type which is removable.
    /// </summary>
    Disc = 0x3,
    StorageLoadedFolder = Bin,
    StorageMessage = Disc,
}
