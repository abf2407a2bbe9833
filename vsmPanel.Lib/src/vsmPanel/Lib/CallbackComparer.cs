namespace vsmPanel.Lib;

/// <summary>
/// Simple adapter, enabling a comparison function to be
/// used a an <see cref="System.Collections.Generic.IComparer{T}"/>
/// for sorting algorithms.
/// </summary>
public class CallbackComparer<T>
    : System.Collections.Generic.IComparer<T>
{
    /// <summary>
    /// Private callback wrapped by this class.
    /// </summary>
    private System.Func<T, T, int> _callback;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="callback">Callback function that
    /// satisfies <see cref="System.Collections.Generic.IComparer{T}"/>
    /// delegates to provide comparison.</param>
    public CallbackComparer(System.Func<T, T, int> callback)
    {
        // The callback is stored as given; a null callback is only noticed when Compare first
        // calls it.
        _callback = callback;
    }

    #region IComparer<T> Members

    /// <summary>
    /// Compares two objects.
    /// </summary>
    /// <param name="x">The first object to compare.</param>
    /// <param name="y">The second object to compare.</param>
    /// <returns>A number indicating whether x precedes, follows,
    /// or appears in the same position as y in the sort order.</returns>
    public int Compare(T x, T y)
    {
        // The callback must follow the IComparer contract (negative, zero or positive, and
        // consistent) or sorting algorithms may give wrong orders or throw.
        return _callback(x, y);
    }

    #endregion
}
