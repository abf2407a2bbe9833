namespace vsmPanel.Data;

/// <summary>
/// Entries changed between BeginUpdate and EndUpdate are reported together through EntriesUpdate.
/// </summary>
public interface IEntriesUpdate<TEntry>
where TEntry : DataObject
{
    /// <summary>
    /// Occurs when the update of the holder is completed.
    /// </summary>
    event EventHandler<EntriesUpdateEventArgs<TEntry>> EntriesUpdate;

    /// <summary>
    /// Indicates the start of a bulk update.
    /// </summary>
    void BeginUpdate();

    /// <summary>
    /// Indicates the end of a bulk update.
    /// </summary>
    void EndUpdate();
}
