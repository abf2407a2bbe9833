namespace vsmPanel.Data;

/// <summary>
/// Defines the edit action when e.g. a schedule is modified.
/// </summary>
public enum EditAction
{
    /// <summary>
    /// The schedule should be updated on the BHS as usual.
    /// </summary>
    OK = 0x00,

    /// <summary>
    /// The schedule should be updated but not resent to the BHS.
    /// </summary>
    Record = 0x01,

    /// <summary>
    /// The schedule should be executed immediately without updating it.
    /// </summary>
    ExecuteNow = 0x02,
}
