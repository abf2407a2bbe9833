/*
 * Adds LINQ-style helpers: ForEach runs an action eagerly, Iterate runs it lazily as items stream
 * through, and AnyNull and HasMultiple stop reading early.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace vsmPanel.Lib.Collections.Extensions;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
    {
        foreach (T item in collection)
            action(item);
    }

    /// <summary>
    /// Deferred: the action runs only while the result is enumerated, once per item on each
    /// enumeration.
    /// </summary>
    public static IEnumerable<T> Iterate<T>(this IEnumerable<T> collection, Action<T> action)
    {
        foreach (T item in collection)
        {
            action(item);
            yield return item;
        }
    }

    public static bool AnyNull<T>(this IEnumerable<T> collection) where T : class
        => collection.Any(item => item == null);

    /// <summary>
    /// Take(2) stops after two items, so a long or endless sequence is not read in full.
    /// </summary>
    public static bool HasMultiple<T>(this IEnumerable<T> collection)
        => collection.Take(2).Count() > 1;
}
