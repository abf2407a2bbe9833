/*
 * Runs a binary search over an IList<T> that is already sorted. It returns the found index, or the
 * bitwise complement of the insertion point. SortedInsert uses that result to keep a list ordered.
 * Some overloads use T's IComparable<T>; the others take a comparer and fall back to
 * Comparer<T>.Default when it is null.
 */
using System;
using System.Collections.Generic;

namespace vsmPanel.Lib.Collections.Extensions;

public static class ListExtensions
{
    public static void SortedInsert<T>(this IList<T> list, T item, IComparer<T> comparer)
    {
        // Searching [1,3,5] for 4 returns ~2 = -3, so the item goes in at index 2. On a match it
        // goes in before the equal element found, which may be any member of a run of equal
        // elements.
        int index = list.BinarySearch(item, comparer);
        if (index < 0) list.Insert(~index, item);
        else list.Insert(index, item);
    }

    public static int BinarySearch<T>(this IList<T> list, T value) where T : IComparable<T>
        => InternBinarySearchComparable(list, 0, list.Count, value);

    public static int BinarySearch<T>(this IList<T> list, int index, int length, T value) where T : IComparable<T>
    {
        // Written as a subtraction so that a large index plus length cannot overflow int before
        // the check.
        if (index < 0 || length < 0 || list.Count - index < length)
            throw new ArgumentException("Invalid length or index.");

        return InternBinarySearchComparable(list, index, length, value);
    }

    public static int BinarySearch<T>(this IList<T> list, T value, IComparer<T> comparer)
        => InternalBinarySearchWithComparer(list, 0, list.Count, value, comparer ?? Comparer<T>.Default);

    public static int BinarySearch<T>(this IList<T> list, int index, int length, T value, IComparer<T> comparer)
    {
        if (index < 0 || length < 0 || list.Count - index < length)
            throw new ArgumentException("Invalid length or index.");

        return InternalBinarySearchWithComparer(list, index, length, value, comparer ?? Comparer<T>.Default);
    }

    private static int InternBinarySearchComparable<T>(IList<T> list, int index, int length, T value)
        where T : IComparable<T>
    {
        int lowIndex = index;
        int highIndex = index + length - 1;

        while (lowIndex <= highIndex)
        {
            // Adding half the gap to lowIndex keeps the midpoint from overflowing, as lowIndex +
            // highIndex could.
            int binarySearchIndex = lowIndex + ((highIndex - lowIndex) >> 1);
            // A null element sorts before any non-null value and equals a null value. A non-null
            // element is compared through its own CompareTo, even when value is null.
            int cmp = list[binarySearchIndex] is null ? (value is null ? 0 : -1) : list[binarySearchIndex].CompareTo(value);
            if (cmp == 0) return binarySearchIndex;
            if (cmp < 0) lowIndex = binarySearchIndex + 1;
            else highIndex = binarySearchIndex - 1;
        }

        // The result is negative, and its complement is where value would be inserted, between
        // index and index + length.
        return ~lowIndex;
    }

    private static int InternalBinarySearchWithComparer<T>(IList<T> list, int index, int length, T value, IComparer<T> comparer)
    {
        int lowIndex = index;
        int highIndex = index + length - 1;

        while (lowIndex <= highIndex)
        {
            int binarySearchIndex = lowIndex + ((highIndex - lowIndex) >> 1);
            // The comparer decides the order, so the list must be sorted by the same comparer for
            // the search to be valid.
            int cmp = comparer.Compare(list[binarySearchIndex], value);
            if (cmp == 0) return binarySearchIndex;
            if (cmp < 0) lowIndex = binarySearchIndex + 1;
            else highIndex = binarySearchIndex - 1;
        }

        return ~lowIndex;
    }
}
