namespace vsmPanel.Data;

public enum CreationDisposition
{
    /// <summary>
    /// Values start at 1; zero is not a defined disposition.
    /// </summary>
    Existing = 0x1,
    New = 0x2,
    Delete = 0x3,
}
