namespace vsmPanel.Data;

/// <summary>
/// Holds entries keyed by rsn and can be enumerated; removals here affect only the local cache.
/// </summary>
public interface IEntryHolder<TEntry> : IEnumerable<TEntry>
where TEntry : DataObject
{
    /// <summary>
    /// Gets the amount of entries.
    /// </summary>
    int EntryCount { get; }

    /// <summary>
    /// Gets a <see cref="TEntry"/> with specified <paramref name="rsn"/> as a key.
    /// </summary>
    /// <param name="rsn">The rsn to initialize the <see cref="TEntry"/> from.</param>
    TEntry this[ulong rsn] { get; }

    /// <summary>
    /// Removes all entries with specified <paramref name="rsns"/> from local cache.
    /// </summary>
    /// <remarks>
    /// Has no influence on database.
    /// </remarks>
    /// <param name="rsns">The RSNs to remove from local cache.</param>
    void RemoveLocal(IEnumerable<ulong> rsns);

    /// <summary>
    /// Removes all local entries.
    /// </summary>
    void Clear();
}
