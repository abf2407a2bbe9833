namespace vsmPanel.Data;

/// <summary>
/// Describes the preferred mode for the entry, whether it has to overlay other entries
/// or has to be fit into empty space.
/// </summary>
public enum EntryMode
{
    /// <summary>
    /// Zero is Default, so an unset value means no overlay.
    /// </summary>
    Default = 0x0,
    Overlay = 0x1,
    Normal = Default,
    PhysicalKeyboard = Default,
    PinProtected = Overlay,
    Keypad = Overlay,
}
