using System;
using System.Collections.Generic;

namespace vsmPanel.Lib;

/// <summary>
/// Adapter enabling callback functions to be used as an
/// <see cref="IEqualityComparer{T}"/>.
/// </summary>
/// <typeparam name="T">The value type to compare.</typeparam>
public class CallbackEqualityComparer<T>
    : IEqualityComparer<T>
{
    /// <summary>
    /// Customizable function to compare two objects for equality.
    /// </summary>
    private Func<T, T, bool> _equals;

    /// <summary>
    /// Customizable function to get a hash code for an object
    /// </summary>
    private Func<T, int> _getHashCode;

    /// <summary>
    /// Initializes a new instance of the
    /// <see cref="CallbackEqualityComparer{T}"/> class with
    /// the specified equality and hash code delegates.
    /// </summary>
    /// <param name="equals">The delegate used to compare objects
    /// for equality.</param>
    /// <param name="getHashCode">The delegate used to obtain
    /// a hash code for an object.</param>
    public CallbackEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
    {
        // Both delegates are stored unchecked; a null delegate fails only when Equals or
        // GetHashCode is called.
        _equals = equals;
        // This delegate must return equal hash codes for any two values the equality delegate
        // calls equal, or hash-based collections will miss matches.
        _getHashCode = getHashCode;
    }

    #region IEqualityComparer<T> Members

    /// <summary>
    /// Determines whether the specified objects are equal.
    /// </summary>
    /// <param name="x">The first object to compare.</param>
    /// <param name="y">The second object to compare.</param>
    /// <returns>True if the objects are equal, false if not.</returns>
    public bool Equals(T x, T y)
    {
        return _equals(x, y);
    }

    /// <summary>
    /// Serves as a hash function for a particular type.
    /// </summary>
    /// <param name="obj">An object to get a hash code for.</param>
    /// <returns>A hash code identifying the object.</returns>
    public int GetHashCode(T obj)
    {
        return _getHashCode(obj);
    }

    #endregion
}
