using System;
using System.Collections.Generic;

namespace vsmPanel.Lib.Extensions;

/// <summary>
/// Helpers on values of any type.
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// A sequence of just this one item.
    /// </summary>
    public static IEnumerable<T> ToEnumerable<T>(this T item)
    {
        yield return item;
    }

    /// <summary>
    /// Runs action on the object unless it is null.
    /// </summary>
    public static void IfNotNull<T>(this T obj, Action<T> action) where T : class
    {
        if (obj != null)
        {
            action(obj);
        }
    }

    /// <exception cref="ArgumentNullException">If value is null.</exception>
    public static void ArgumentNotNull<T>(this T value, string name)
    {
        if (value == null)
        {
            throw new ArgumentNullException(name);
        }
    }

    /// <summary>
    /// Stores value in target and returns true when they differed, like Tools.Set.
    /// </summary>
    public static bool Set<T>(this T value, ref T target) where T : struct
    {
        return Tools.Set(ref target, value);
    }
}
