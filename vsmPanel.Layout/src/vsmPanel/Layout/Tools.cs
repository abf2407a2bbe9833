namespace vsmPanel.Layout;

using System;
using Microsoft.FSharp.Core;

static class Tools
{
    /// <summary>
    /// Returns Some when the strings match, ignoring case, and None otherwise, so it can serve as
    /// an F# partial active pattern.
    /// </summary>
    internal static FSharpOption<Unit> matchText(string str, string arg)
    {
        // Use ordinal case-insensitive comparison for string matching.
        if (string.Compare(str, arg, StringComparison.OrdinalIgnoreCase) == 0)
        {
            return FSharpOption<Unit>.Some(null);
        }
        // In F#, a null FSharpOption is None.
        return null;
    }

    /// <summary>
    /// Applies the action to the value of a Some and does nothing for None, so an attribute the
    /// layout leaves out keeps the element's own setting.
    /// </summary>
    internal static void ifSome<T>(FSharpFunc<T, Unit> action, FSharpOption<T> option)
    {
        if (option != null)
        {
            action.Invoke(option.Value);
        }
    }
}
